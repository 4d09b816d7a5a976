using System.Text.Json;

namespace SessionViewer.Sessions;

// One decoded value per JSON file, reread only when the file's mtime
// moves: every refresh lists the whole folder. A file that will not
// decode caches its failure; the mtime moving is the retry.
public sealed class JsonFileCache<T> where T : struct
{
    private readonly Func<JsonElement, T?> _parse;
    private readonly Dictionary<string, (DateTime, T?)> _files;

    public JsonFileCache(Func<JsonElement, T?> parse)
    {
        _parse = parse;
        _files = [];
    }

    public List<T> Read(string folder, string pattern, SearchOption search)
    {
        if (!Directory.Exists(folder))
        {
            // Emptying the cache means a folder that comes back is parsed again in full.
            _files.Clear();
            return [];
        }

        var seen = new HashSet<string>();
        foreach (var path in Directory.EnumerateFiles(folder, pattern, search))
        {
            seen.Add(path);
            var timestamp = File.GetLastWriteTimeUtc(path);
            // Any change counts, not just a newer time, so a file restored with an older mtime is
            // reread.
            if (!_files.TryGetValue(path, out var entry) || entry.Item1 != timestamp)
                _files[path] = (timestamp, Parse(path));
        }
        // The keys are copied first, since removing during enumeration throws.
        foreach (var path in _files.Keys.Where(path => !seen.Contains(path)).ToList())
            _files.Remove(path);
        return _files.Values.Where(file => file.Item2 is not null).Select(file => file.Item2!.Value).ToList();
    }

    private T? Parse(string path)
    {
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            return _parse(document.RootElement);
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            // Only read and JSON errors become a cached null; other exceptions from _parse still
            // propagate.
            return null;
        }
    }
}
