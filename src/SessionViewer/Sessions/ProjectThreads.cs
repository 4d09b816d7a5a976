/*
 * Reads thread JSON files from one folder into ProjectThread entries keyed by thread session id.
 * The constructor gives Parse to a JsonFileCache. Read asks that cache for the folder's top-level
 * *.json files, unwraps each parsed value and builds the dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SessionViewer.Sessions;

public sealed record ProjectThread(string ThreadSessionId, string Title, bool IsResolved);

public sealed class ProjectThreads
{
    private string _threadsFolder;
    private readonly JsonFileCache<ProjectThreadValue> _files;

    public ProjectThreads(string threadsFolder)
    {
        _threadsFolder = threadsFolder;
        _files = new JsonFileCache<ProjectThreadValue>(Parse);
    }

    public IReadOnlyDictionary<string, ProjectThread> Read()
    {
        // When two files share a session id, the last one in the cache's sequence replaces the
        // earlier ones.
        return _files.Read(_threadsFolder, "*.json", SearchOption.TopDirectoryOnly)
            .Select(value => value.Thread)
            .GroupBy(thread => thread.ThreadSessionId)
            .ToDictionary(group => group.Key, group => group.Last());
    }

    private static ProjectThreadValue? Parse(JsonElement root)
    {
        // A root that is not an object, or a session_id that is missing or not a string, gives null.
        if (AppSessionRecords.GetStringOrNull(root, "session_id") is not { } sessionId)
            return null;

        // A missing or non-string title becomes an empty string.
        var title = AppSessionRecords.GetStringOrNull(root, "title") ?? string.Empty;
        // Only a JSON true counts, so a missing property, false or the string "true" all give
        // false.
        var isResolved = root.TryGetProperty("resolved", out var resolved) &&
                         resolved.ValueKind == JsonValueKind.True;

        return new ProjectThreadValue(new ProjectThread(sessionId, title, isResolved));
    }

    private readonly record struct ProjectThreadValue(ProjectThread Thread);
}
