/*
 * Builds per-session state from app session files. A JsonFileCache decodes each local_*.json under
 * the root, Parse turns each file into a CLI session id paired with an AppSessionRecord, and Read
 * folds those pairs into a dictionary; files whose mtime has not moved are not reread between
 * calls.
 */
using System.Text.Json;

namespace SessionViewer.Sessions;

// The state behind each local_*.json under appSessions/, keyed by the CLI
// session id; when several files name the same id, the last one read wins.
public sealed class AppSessionRecords {
    private string _appSessionsRoot;
    private readonly JsonFileCache<(string, AppSessionRecord)> _files;

    public AppSessionRecords(string appSessionsRoot)
    {
        _appSessionsRoot = appSessionsRoot;
        _files = new JsonFileCache<(string, AppSessionRecord)>(Parse);
    }

    public IReadOnlyDictionary<string, AppSessionRecord> Read() =>
        _files.Read(_appSessionsRoot, "local_*.json", SearchOption.AllDirectories)
            .GroupBy(entry => entry.Item1)
            .ToDictionary(group => group.Key, group => group.Last().Item2);

    /// <summary>
    /// Returns null when cliSessionId is absent or not a string, so the cache drops that file; any
    /// other missing field becomes an empty string.
    /// </summary>
    private static (string, AppSessionRecord)? Parse(JsonElement root)
    {
        var cliSessionId = GetStringOrNull(root, "cliSessionId");
        if (cliSessionId is null)
            return null;
        // A missing object leaves a default JsonElement of Undefined kind, so GetStringOrNull
        // yields null and the field falls back to empty.
        var spawn = root.TryGetProperty("remoteControlSpawn", out var s) ? s : default;
        var summary = root.TryGetProperty("postTurnSummary", out var p) ? p : default;
        // isArchived is true only for a JSON true; false, an absent property or a string "true"
        // all give false.
        return (
            cliSessionId,
            new AppSessionRecord(
                GetStringOrNull(root, "title") ?? "",
                GetStringOrNull(spawn, "ccrSessionId") ?? "",
                GetStringOrNull(root, "sessionId") ?? "",
                GetStringOrNull(root, "cwd") ?? "",
                root.TryGetProperty("isArchived", out var a) && a.ValueKind == JsonValueKind.True,
                GetStringOrNull(summary, "status_detail") ?? ""));
    }

    internal static string? GetStringOrNull(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
