using System.Text.Encodings.Web;
using System.Text.Json;
using SessionViewer.Sessions;

namespace SessionViewer.Tests;

/// <summary>
/// A throwaway ~/.claude folder and Claude app folder, with a catalog over them built from the same
/// parts that Program.cs registers.
/// </summary>
internal sealed class SampleProfile : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("session-viewer-").FullName;

    public SampleProfile()
    {
        Catalog = new SessionCatalog(ClaudeRoot, new TranscriptCache(), new AppSessionRecords(AppFolder), new ProjectThreads(ThreadsFolder));
    }

    public SessionCatalog Catalog { get; }

    public string ClaudeRoot => Path.Combine(_root, ".claude");

    public string AppFolder => Path.Combine(_root, "claude-code-sessions");

    public string ThreadsFolder => Path.Combine(ClaudeRoot, "companion", "threads");

    public string ProjectFolder => Path.Combine(ClaudeRoot, "projects", "-home-me-app");

    /// <summary>Appends lines to a session's transcript and gives its path.</summary>
    public string Transcript(string sessionId, params string[] lines) =>
        Append(Path.Combine(ProjectFolder, sessionId + ".jsonl"), lines);

    /// <summary>Appends lines to a worker's transcript, writing its meta file when one is given.</summary>
    public string Worker(string sessionId, string agentId, object? meta, params string[] lines)
    {
        var path = Append(Path.Combine(ProjectFolder, sessionId, "subagents", $"agent-{agentId}.jsonl"), lines);
        if (meta is not null)
        {
            File.WriteAllText(Path.ChangeExtension(path, ".meta.json"), JsonSerializer.Serialize(meta));
        }
        return path;
    }

    /// <summary>The Claude app's record of a session.</summary>
    public void Record(string sessionId, string hostId, bool archived = false, string thread = "", string title = "") =>
        Write(Path.Combine(AppFolder, $"local_{sessionId}.json"), new
        {
            cliSessionId = sessionId,
            sessionId = hostId,
            title,
            isArchived = archived,
            remoteControlSpawn = new { ccrSessionId = thread },
        });

    public void Thread(string threadId, string title, bool resolved = false) =>
        Write(Path.Combine(ThreadsFolder, threadId + ".json"), new { session_id = threadId, title, resolved });

    /// <summary>Refreshes the catalog and gives the named session.</summary>
    public Session Session(string sessionId)
    {
        Catalog.Refresh();
        return Catalog.Snapshot.Sessions.Single(session => session.SessionId == sessionId);
    }

    public static string Prompt(string text, int minutesAgo = 5) =>
        Line("user", minutesAgo, new { content = text });

    public static string Reply(string text, int minutesAgo = 5) =>
        Line("assistant", minutesAgo, new { content = new[] { new { type = "text", text } } });

    public static string ToolCall(string id, string name, object input, int minutesAgo = 5) =>
        Line("assistant", minutesAgo, new { content = new[] { new { type = "tool_use", id, name, input } } });

    public static string ToolResult(string id, int minutesAgo = 5) =>
        Line("user", minutesAgo, new { content = new[] { new { type = "tool_result", tool_use_id = id } } });

    /// <summary>A transcript line as the CLI writes it, with tags left unescaped.</summary>
    public static string Line(string type, int minutesAgo, object message) => JsonSerializer.Serialize(
        new { type, timestamp = At(minutesAgo), message },
        new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    /// <summary>An assistant line that reports a failed API call instead of a reply.</summary>
    public static string ApiError(int minutesAgo = 5) =>
        $"{{\"type\":\"assistant\",\"isApiErrorMessage\":true,\"timestamp\":\"{At(minutesAgo)}\"}}";

    public static string At(int minutesAgo) => DateTimeOffset.Now.AddMinutes(-minutesAgo).ToString("O");

    public void Dispose() => Directory.Delete(_root, recursive: true);

    private static string Append(string path, string[] lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.AppendAllLines(path, lines);
        return path;
    }

    private static void Write(string path, object value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(value));
    }
}
