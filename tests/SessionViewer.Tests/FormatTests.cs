/*
 * Checks the Format helpers against fixed strings, building each Session through one helper whose
 * defaults make a live, working session with no workers and no latest step.
 */
using SessionViewer.Components.Shared;
using SessionViewer.Sessions;

namespace SessionViewer.Tests;

public sealed class FormatTests
{
    /// <summary>
    /// Each status passed becomes one worker with ids a0, a1 and so on, so the number of statuses
    /// is the number of workers the summary counts.
    /// </summary>
    private static Session Session(SessionState state = SessionState.Working, string waitingFor = "", params WorkerStatus[] workers) => new(
        "s", "Title", true, state, "local_s", waitingFor, DateTimeOffset.Now, null, "",
        workers.Select((status, i) => new Worker($"a{i}", "", "", "", status, DateTimeOffset.Now, null)).ToList(), "s.jsonl");

    [Fact]
    public void AgoCountsSecondsMinutesAndHours()
    {
        // Three days reads as "72h ago", so hours are the largest unit these tests expect;
        // DateTimeOffset.MinValue must give "no activity".
        Assert.Equal(
            ["5s ago", "5m ago", "72h ago", "no activity"],
            new[] { TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(5), TimeSpan.FromDays(3) }
                .Select(age => Format.Ago(DateTimeOffset.Now - age))
                .Append(Format.Ago(DateTimeOffset.MinValue)));
    }

    [Fact]
    public void WorkerSummaryCountsTheRunningWorkers()
    {
        Assert.Equal("no workers", Format.WorkerSummary(Session()));
        Assert.Equal("1 of 2 workers running", Format.WorkerSummary(Session(workers: [WorkerStatus.Running, WorkerStatus.Finished])));
        // With nothing running the wording changes to "none running" rather than "0 of 2".
        Assert.Equal("2 workers, none running", Format.WorkerSummary(Session(workers: [WorkerStatus.Failed, WorkerStatus.Stopped])));
    }

    [Fact]
    public void BlockedStateLabelNamesWhatItWaitsForWhenKnown()
    {
        Assert.Equal("waiting on you: AskUserQuestion", Format.StateLabel(Session(SessionState.Blocked, "AskUserQuestion")));
        Assert.Equal("waiting on you", Format.StateLabel(Session(SessionState.Blocked)));
    }
}
