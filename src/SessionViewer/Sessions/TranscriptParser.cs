using System.Collections.Immutable;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SessionViewer.Sessions;

/// <summary>Folds one transcript into the state the page shows.</summary>
public sealed class TranscriptState
{
    /// <summary>The latest /rename title, if the session was ever renamed. It always wins over the AI title.</summary>
    public string? CustomTitle { get; set; }

    /// <summary>The latest AI-generated title Claude maintains for the session.</summary>
    public string? AiTitle { get; set; }

    /// <summary>When the newest line in the transcript was written.</summary>
    public DateTimeOffset LastActivity { get; set; }

    /// <summary>Whether Claude's most recent turn failed before it could answer.</summary>
    public bool IsErroring => LastErrorAt > LastReplyAt;

    /// <summary>The session's steps in order, oldest first.</summary>
    public ImmutableList<Step> Steps { get; set; } = [];

    /// <summary>Every tool call that was answered. One that was not is still running.</summary>
    public HashSet<string> AnsweredToolUseIds { get; } = [];

    /// <summary>Each finished task, keyed by task id, with its status and when we read it.</summary>
    public Dictionary<string, (string Status, DateTimeOffset At)> TaskNotifications { get; } = [];

    /// <summary>When the most recent turn failed. Clears once a later reply comes back.</summary>
    public DateTimeOffset LastErrorAt { get; set; } = DateTimeOffset.MinValue;

    /// <summary>When the most recent assistant reply landed.</summary>
    public DateTimeOffset LastReplyAt { get; set; } = DateTimeOffset.MinValue;
}

/// <summary>
/// Turns transcript lines into state. A transcript is append-only, so applying the lines in order as they
/// are written gives the same answer as reading the file from the start: that is what lets the viewer keep
/// what it has already read, instead of folding in a 60 thousand line file on every refresh.
/// </summary>
public static partial class TranscriptParser
{
    /// <summary>The longest detail text kept for one step.</summary>
    public const int MaxDetailLength = 4000;

    /// <summary>The longest one-line summary kept for one step.</summary>
    private const int MaxSummaryLength = 240;

    /// <summary>Folds one transcript line into the state.</summary>
    public static void Apply(TranscriptState state, string line)
    {
        // Blank lines, including the empty pieces Split leaves between consecutive newlines, and
        // anything not opening a JSON object are skipped.
        if (line.Length == 0 || line[0] != '{')
        {
            return;
        }

        JsonDocument document;
        try
        {
            // A malformed line is dropped for good, because the cache moves its offset past it.
            document = JsonDocument.Parse(line);
        }
        catch (JsonException)
        {
            return;
        }

        using (document)
        {
            var root = document.RootElement;
            var at = ReadTimestamp(root);
            // LastActivity only moves forward, so an older or unreadable timestamp (MinValue)
            // never pulls it back.
            if (at > state.LastActivity)
            {
                state.LastActivity = at;
            }

            switch (ReadString(root, "type"))
            {
                case "custom-title":
                    // A title line without a customTitle string keeps the previous title rather
                    // than clearing it.
                    state.CustomTitle = ReadString(root, "customTitle") ?? state.CustomTitle;
                    break;
                case "ai-title":
                    state.AiTitle = ReadString(root, "aiTitle") ?? state.AiTitle;
                    break;
                case "user":
                    ApplyUser(state, root, at);
                    break;
                case "assistant":
                    // An API error line counts as an error, not a reply, and adds no steps;
                    // IsErroring compares the two times, so a later reply clears it.
                    if (root.TryGetProperty("isApiErrorMessage", out var isError)
                        && isError.ValueKind == JsonValueKind.True)
                    {
                        state.LastErrorAt = at;
                    }
                    else
                    {
                        state.LastReplyAt = at;
                        ApplyAssistant(state, root, at);
                    }
                    break;
                case "system":
                    // A system api_error line marks the same failure as an assistant error line
                    // does.
                    if (ReadString(root, "subtype") == "api_error")
                    {
                        state.LastErrorAt = at;
                    }
                    break;
            }

            // A background worker reports back as a task-notification, and Claude Code wraps it in more
            // than one envelope, so the tags are pulled out of the raw line rather than out of the JSON.
            if (line.Contains("<task-notification>", StringComparison.Ordinal))
            {
                // This check runs for every line type, after the switch.
                ApplyNotification(state, line, at);
            }
        }
    }

    /// <summary>Records what the user typed and which tool calls came back with a result.</summary>
    private static void ApplyUser(TranscriptState state, JsonElement root, DateTimeOffset at)
    {
        if (!root.TryGetProperty("message", out var message) || !message.TryGetProperty("content", out var content))
        {
            return;
        }

        // Content is either one plain string or an array of blocks; any other kind is ignored.
        if (content.ValueKind == JsonValueKind.String)
        {
            AddPrompt(state, at, content.GetString() ?? string.Empty);
            return;
        }
        if (content.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        foreach (var block in content.EnumerateArray())
        {
            switch (ReadString(block, "type"))
            {
                case "text":
                    AddPrompt(state, at, ReadString(block, "text") ?? string.Empty);
                    break;
                case "tool_result":
                    // Only the id is kept; the set makes a repeated result harmless.
                    if (ReadString(block, "tool_use_id") is { } toolUseId)
                    {
                        state.AnsweredToolUseIds.Add(toolUseId);
                    }
                    break;
            }
        }
    }

    /// <summary>Adds a step for each piece of text Claude wrote and each tool it called.</summary>
    private static void ApplyAssistant(TranscriptState state, JsonElement root, DateTimeOffset at)
    {
        if (!root.TryGetProperty("message", out var message)
            || !message.TryGetProperty("content", out var content)
            || content.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        foreach (var block in content.EnumerateArray())
        {
            switch (ReadString(block, "type"))
            {
                case "text":
                {
                    var text = ReadString(block, "text") ?? string.Empty;
                    // Whitespace-only text makes no step.
                    if (text.Trim().Length > 0)
                    {
                        // Steps is immutable, so each Add swaps in a new list and anyone holding
                        // the old one keeps a stable copy.
                        state.Steps = state.Steps.Add(new Step(at, StepKind.Text, string.Empty, OneLine(text), Cut(text), string.Empty));
                    }
                    break;
                }
                case "tool_use":
                {
                    var name = ShortToolName(ReadString(block, "name") ?? "tool");
                    // A missing input leaves a default element of kind Undefined, which gives an
                    // empty detail and, not being an object, an empty target.
                    var input = block.TryGetProperty("input", out var value) ? value : default;
                    var detail = input.ValueKind == JsonValueKind.Undefined ? string.Empty : Cut(input.GetRawText());
                    state.Steps = state.Steps.Add(new Step(at, StepKind.Tool, name, ToolTarget(input), detail, ReadString(block, "id") ?? string.Empty));
                    break;
                }
            }
        }
    }

    /// <summary>Records the status a background task reported when it finished.</summary>
    private static void ApplyNotification(TranscriptState state, string line, DateTimeOffset at)
    {
        var taskId = TaskIdPattern().Match(line);
        var status = StatusPattern().Match(line);
        if (taskId.Success && status.Success)
        {
            // Both tags must be in the line, and only the first match of each counts; a later
            // notification for the same task id overwrites the earlier one.
            state.TaskNotifications[taskId.Groups[1].Value] = (status.Groups[1].Value, at);
        }
    }

    /// <summary>Adds a prompt step, unless there is nothing left of it once it is on one line.</summary>
    private static void AddPrompt(TranscriptState state, DateTimeOffset at, string text)
    {
        var summary = OneLine(text);
        if (summary.Length > 0)
        {
            state.Steps = state.Steps.Add(new Step(at, StepKind.Prompt, string.Empty, summary, Cut(text), string.Empty));
        }
    }

    /// <summary>Drops the server prefix from an MCP tool name.</summary>
    public static string ShortToolName(string name)
    {
        // LastIndexOf keeps only the part after the last "__": "a__b__c" gives "c"; a name without
        // "__" is returned as is.
        var separator = name.LastIndexOf("__", StringComparison.Ordinal);
        return separator >= 0 ? name.Substring(separator + 2) : name;
    }

    /// <summary>The most telling argument of a tool call, such as the file or the command.</summary>
    private static string ToolTarget(JsonElement input)
    {
        if (input.ValueKind != JsonValueKind.Object)
        {
            return string.Empty;
        }

        // The first key in TargetKeys order holding a non-empty string wins; non-string values are
        // passed over.
        foreach (var key in TargetKeys)
        {
            var value = ReadString(input, key);
            if (!string.IsNullOrEmpty(value))
            {
                return OneLine(value);
            }
        }
        return string.Empty;
    }

    /// <summary>Text on a single line, without tags, cut to the summary length.</summary>
    public static string OneLine(string text)
    {
        // Tags become spaces before whitespace collapses so words on either side don't join:
        // "<b>a</b>b" gives "a b".
        var line = WhitespacePattern().Replace(TagPattern().Replace(text, " "), " ").Trim();
        // Past 240 characters the summary is the first 240 plus an ellipsis, 241 in all.
        return line.Length > MaxSummaryLength ? line.Substring(0, MaxSummaryLength) + "…" : line;
    }

    private static string Cut(string text)
    {
        return text.Length > MaxDetailLength ? text.Substring(0, MaxDetailLength) + "…" : text;
    }

    private static DateTimeOffset ReadTimestamp(JsonElement root)
    {
        var text = ReadString(root, "timestamp");
        // A missing or unparsable timestamp becomes MinValue, which Format shows as no activity.
        if (text is null || !DateTimeOffset.TryParse(text, out var at))
        {
            return DateTimeOffset.MinValue;
        }
        return at;
    }

    private static string? ReadString(JsonElement element, string name)
    {
        // A non-object element or a non-string value yields null, so callers fall back to their
        // defaults.
        if (element.ValueKind != JsonValueKind.Object
            || !element.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.String)
        {
            return null;
        }
        return value.GetString();
    }

    [GeneratedRegex("<task-id>([^<]+)</task-id>")]
    private static partial Regex TaskIdPattern();

    /// <summary>
    /// Only a status of lower-case letters and underscores is recognised.
    /// </summary>
    [GeneratedRegex("<status>([a-z_]+)</status>")]
    private static partial Regex StatusPattern();

    [GeneratedRegex("<[^>]*>")]
    private static partial Regex TagPattern();

    [GeneratedRegex("\\s+")]
    private static partial Regex WhitespacePattern();

    /// <summary>Tool arguments worth showing, in the order they are looked for.</summary>
    private static readonly string[] TargetKeys = ["file_path", "command", "pattern", "description", "text", "url", "query", "prompt", "message"];
}
