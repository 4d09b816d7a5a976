/*
 * Drives SessionCatalog.Refresh over a SampleProfile and checks what each Session receives: its
 * state, its title, its live and project-thread flags, its workers' statuses and order, the
 * 24-hour window with newest-first order, and ReadSteps following appended lines. Each test writes
 * records, threads and transcript lines first, then refreshes once and reads the snapshot.
 * SampleProfile.Session refreshes again on every call, so a record rewritten afterwards shows up
 * there.
 */
using SessionViewer.Sessions;
using static SessionViewer.Tests.SampleProfile;

namespace SessionViewer.Tests;

public sealed class SessionCatalogTests : IDisposable
{
    private readonly SampleProfile _profile = new();

    public void Dispose() => _profile.Dispose();

    [Fact]
    public void StateFollowsTheLatestStep()
    {
        // Every session except "ended" gets a live record, so the other states come from the
        // transcript alone; the archived one is Ended whatever its last step is.
        foreach (var id in new[] { "ended", "error", "blocked", "answered", "idle", "empty", "working" })
        {
            _profile.Record(id, "local_" + id, archived: id == "ended");
        }
        _profile.Transcript("ended", Reply("done"));
        // The error line is the newest, one minute old against the reply's two minutes, so
        // IsErroring holds and Error wins over Idle.
        _profile.Transcript("error", Reply("first", 2), ApiError(1));
        _profile.Transcript("blocked", ToolCall("t1", "AskUserQuestion", new { question = "Which?" }));
        // The ExitPlanMode call has a matching result, so it cannot block, and the session falls
        // through to Working with nothing in WaitingFor.
        _profile.Transcript("answered", ToolCall("t2", "ExitPlanMode", new { }), ToolResult("t2"));
        _profile.Transcript("idle", Prompt("hi"), Reply("hello"));
        // A single empty line yields no step, so the latest step is null, which gives Idle and a
        // null LatestStep.
        _profile.Transcript("empty", "");
        // An unanswered Bash call is not one of the blocking tools, so the session counts as
        // Working rather than Blocked.
        _profile.Transcript("working", ToolCall("t3", "Bash", new { command = "make" }));

        _profile.Catalog.Refresh();
        var sessions = _profile.Catalog.Snapshot.Sessions.ToDictionary(session => session.SessionId);

        Assert.Equal(SessionState.Ended, sessions["ended"].State);
        Assert.Equal(SessionState.Error, sessions["error"].State);
        Assert.Equal((SessionState.Blocked, "AskUserQuestion"), (sessions["blocked"].State, sessions["blocked"].WaitingFor));
        Assert.Equal((SessionState.Working, ""), (sessions["answered"].State, sessions["answered"].WaitingFor));
        Assert.Equal(SessionState.Idle, sessions["idle"].State);
        Assert.Equal((SessionState.Idle, (Step?)null), (sessions["empty"].State, sessions["empty"].LatestStep));
        Assert.Equal(SessionState.Working, sessions["working"].State);
    }

    [Fact]
    public void TitleIsTheFirstOfRenameThreadRecordAiTitleAndId()
    {
        var rename = "{\"type\":\"custom-title\",\"customTitle\":\"Renamed\"}";
        var aiTitle = "{\"type\":\"ai-title\",\"aiTitle\":\"AI title\"}";
        _profile.Thread("thread", "Thread title");
        // Session a has all four title sources, b lacks the rename, c the thread, and d the
        // record, which also skips the thread lookup; e has none. Each title is the first
        // non-empty of rename, thread, record and AI title, then the session id.
        _profile.Record("a", "local_a", thread: "thread", title: "Record title");
        _profile.Record("b", "local_b", thread: "thread", title: "Record title");
        _profile.Record("c", "local_c", title: "Record title");
        _profile.Transcript("a", rename, aiTitle);
        _profile.Transcript("b", aiTitle);
        _profile.Transcript("c", aiTitle);
        _profile.Transcript("d", aiTitle);
        _profile.Transcript("e", Prompt("hi"));

        _profile.Catalog.Refresh();

        Assert.Equal(
            ["Renamed", "Thread title", "Record title", "AI title", "e"],
            _profile.Catalog.Snapshot.Sessions.OrderBy(session => session.SessionId).Select(session => session.Title));
    }

    [Fact]
    public void LiveAndProjectThreadsFollowTheRecordAndTheThread()
    {
        _profile.Thread("open", "Open");
        _profile.Thread("closed", "Closed", resolved: true);
        // The record's thread value is the id looked up among the threads; "unknown" has no
        // record, so it is neither live nor in a thread.
        _profile.Record("live", "local_live", thread: "open");
        _profile.Record("archived", "local_archived", archived: true, thread: "open");
        _profile.Record("resolved", "local_resolved", thread: "closed");
        foreach (var id in new[] { "live", "archived", "resolved", "unknown" })
        {
            _profile.Transcript(id, Prompt("hi"));
        }

        _profile.Catalog.Refresh();

        // Each string reads "id: IsLive IsProjectThread": archived is not live but its thread is
        // open, resolved is live but its thread is closed.
        Assert.Equal(
            ["archived: False True", "live: True True", "resolved: True False", "unknown: False False"],
            _profile.Catalog.Snapshot.Sessions.OrderBy(session => session.SessionId)
                .Select(session => $"{session.SessionId}: {session.IsLive} {session.IsProjectThread}"));
        // HostSessionId comes from the record's sessionId field, "local_live" here.
        Assert.Equal("local_live", _profile.Session("live").HostSessionId);
    }

    [Fact]
    public void WorkerStatusFollowsNotificationsAnswersAndTheSession()
    {
        _profile.Record("s", "local_s");
        // The notifications name workers by agent id, and the two tool results answer the calls
        // named in the meta files of answered and busy.
        _profile.Transcript("s",
            Prompt("<task-notification><task-id>done</task-id><status>completed</status></task-notification>"),
            Prompt("<task-notification><task-id>broke</task-id><status>failed</status></task-notification>"),
            Prompt("<task-notification><task-id>killed</task-id><status>killed</status></task-notification>"),
            ToolResult("toolu_answered"),
            ToolResult("toolu_busy"));
        // These three have no meta file and so no tool call. Their status comes from the
        // notifications: completed gives Finished, failed gives Failed, and any other status, here
        // killed, gives Stopped.
        _profile.Worker("s", "done", null, Prompt("go", 9));
        _profile.Worker("s", "broke", null, Prompt("go", 8));
        _profile.Worker("s", "killed", null, Prompt("go", 7));
        // Answered's call was answered and its last step is text, so it is Finished; busy's call
        // was answered but ends on a tool call, so it stays Running, as does running, whose call
        // has no answer.
        _profile.Worker("s", "answered", new { description = "Find the tests", agentType = "Explore", toolUseId = "toolu_answered" }, Reply("found", 6));
        _profile.Worker("s", "busy", new { toolUseId = "toolu_busy" }, ToolCall("x", "Read", new { file_path = "a" }, 5));
        _profile.Worker("s", "running", new { toolUseId = "toolu_running" }, Reply("working", 4));

        var workers = _profile.Session("s").Workers;

        // Newest first, and a worker whose meta file has no description shows its agent id.
        Assert.Equal(
            ["running Running", "busy Running", "Find the tests Finished", "killed Stopped", "broke Failed", "done Finished"],
            workers.Select(worker => $"{worker.Description} {worker.Status}"));
        // In newest-first order, index 2 is "answered", the worker whose meta gave both fields.
        Assert.Equal(("Explore", "toolu_answered"), (workers[2].AgentType, workers[2].ToolUseId));

        // Once archived, the session is not live, so running, with no notification and no answer,
        // falls from Running to Stopped.
        _profile.Record("s", "local_s", archived: true);
        Assert.Equal(WorkerStatus.Stopped, _profile.Session("s").Workers[0].Status);
    }

    [Fact]
    public void TodaysListHoldsTranscriptsWrittenInThePastDayNewestFirst()
    {
        // The window tests the file's write time, not the line's timestamp: older's line is an
        // hour old but its file was just written, so it stays, while the order follows the
        // timestamps.
        _profile.Transcript("older", Prompt("hi", 60));
        _profile.Transcript("newer", Prompt("hi", 1));
        var stale = _profile.Transcript("stale", Prompt("hi", 1));
        // Backdating the file 25 hours puts it outside the 24-hour window though its only line is
        // a minute old.
        File.SetLastWriteTimeUtc(stale, DateTime.UtcNow.AddHours(-25));

        _profile.Catalog.Refresh();

        Assert.Equal(["newer", "older"], _profile.Catalog.Snapshot.Sessions.Select(session => session.SessionId));
    }

    [Fact]
    public void ReadStepsFollowsTheSessionAndTheWorkerAsTheyGrow()
    {
        var transcript = _profile.Transcript("s", Prompt("hi"));
        var worker = _profile.Worker("s", "w", null, Prompt("look"));
        var session = _profile.Session("s");
        // The handler is attached after the refresh inside Session, so that refresh is not
        // counted.
        var changed = 0;
        _profile.Catalog.Changed += () => changed++;

        Assert.Equal(["hi"], _profile.Catalog.ReadSteps(session, null).Select(step => step.Summary));
        Assert.Equal(["look"], _profile.Catalog.ReadSteps(session, "w").Select(step => step.Summary));

        File.AppendAllLines(transcript, [Reply("hello")]);
        File.AppendAllLines(worker, [Reply("found")]);
        _profile.Catalog.Refresh();

        Assert.Equal(1, changed);
        // The Session object read before the appends still gives the new steps, because ReadSteps
        // reads through the cache by path on every call.
        Assert.Equal(["hi", "hello"], _profile.Catalog.ReadSteps(session, null).Select(step => step.Summary));
        Assert.Equal(["look", "found"], _profile.Catalog.ReadSteps(session, "w").Select(step => step.Summary));
    }
}
