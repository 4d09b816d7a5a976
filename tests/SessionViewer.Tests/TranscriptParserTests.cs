/*
 * Feeds raw lines to TranscriptParser.Apply one at a time on a single TranscriptState and checks
 * titles, the error flag, task notifications, tool-step summaries, and that unparseable lines
 * leave the state as it was.
 */
using SessionViewer.Sessions;
using static SessionViewer.Tests.SampleProfile;

namespace SessionViewer.Tests;

public sealed class TranscriptParserTests
{
    private readonly TranscriptState _state = new();

    private void Apply(params string[] lines)
    {
        foreach (var line in lines)
        {
            TranscriptParser.Apply(_state, line);
        }
    }

    [Fact]
    public void RenameTitleStaysAndATitleLineWithoutItsStringKeepsThePrevious()
    {
        // The third and fourth lines are title lines without a string value, so each keeps the
        // earlier title, "Renamed" and "AI title".
        Apply(
            "{\"type\":\"custom-title\",\"customTitle\":\"Renamed\"}",
            "{\"type\":\"ai-title\",\"aiTitle\":\"AI title\"}",
            "{\"type\":\"custom-title\"}",
            "{\"type\":\"ai-title\",\"aiTitle\":7}");

        Assert.Equal(("Renamed", "AI title"), (_state.CustomTitle, _state.AiTitle));
    }

    [Fact]
    public void ApiErrorsMarkTheSessionErroringUntilALaterReply()
    {
        // The API error line adds no step, so Steps holds only "hello".
        Apply(Reply("hello", 4), ApiError(3));
        Assert.True(_state.IsErroring);
        Assert.Single(_state.Steps);

        Apply(Reply("back", 2));
        Assert.False(_state.IsErroring);

        // A system line with subtype api_error sets the flag as well, not only an assistant line
        // marked isApiErrorMessage.
        Apply($"{{\"type\":\"system\",\"subtype\":\"api_error\",\"timestamp\":\"{At(1)}\"}}");
        Assert.True(_state.IsErroring);
    }

    [Fact]
    public void TaskNotificationRecordsItsTaskIdAndStatus()
    {
        Apply(Prompt("<task-notification><task-id>a1</task-id><status>completed</status></task-notification>"));

        Assert.Equal("completed", _state.TaskNotifications["a1"].Status);
    }

    [Fact]
    public void ToolStepsDropTheServerPrefixAndShowTheFirstTargetKey()
    {
        // The "mcp__srv__" prefix is dropped to leave "read", and file_path is chosen over query;
        // for Bash, command is chosen though description comes first.
        Apply(
            ToolCall("t1", "mcp__srv__read", new { query = "q", file_path = "/src/a.cs" }),
            ToolCall("t2", "Bash", new { description = "Run the tests", command = "dotnet test" }));

        Assert.Equal(
            ["read /src/a.cs", "Bash dotnet test"],
            _state.Steps.Select(step => $"{step.ToolName} {step.Summary}"));
        Assert.Equal("t2", _state.Steps[1].ToolUseId);
    }

    [Fact]
    public void BlankNonJsonAndMalformedLinesChangeNothing()
    {
        // The last line is cut off mid-object, so its timestamp must not move LastActivity off
        // DateTimeOffset.MinValue.
        Apply("", "not json", "{\"type\":\"user\",\"timestamp\":\"2026-01-01T00:00:00Z\",\"message\":{\"content\":");

        Assert.Empty(_state.Steps);
        Assert.Equal(DateTimeOffset.MinValue, _state.LastActivity);
    }
}
