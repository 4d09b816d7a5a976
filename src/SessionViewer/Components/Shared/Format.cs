/*
 * Turns session and worker data into the short strings and CSS class names that the cards and
 * pages render, so the markup never branches on state itself.
 */
using SessionViewer.Sessions;

namespace SessionViewer.Components.Shared;

/// <summary>Display formatting shared by the pages.</summary>
public static class Format
{
    public static string Clock(DateTimeOffset at)
    {
        // MinValue marks a missing time and yields an empty string; any other time is shown in the
        // machine's local zone, for example 14:05.
        return at == DateTimeOffset.MinValue ? string.Empty : at.ToLocalTime().ToString("HH:mm");
    }

    public static string Ago(DateTimeOffset at)
    {
        if (at == DateTimeOffset.MinValue)
        {
            return "no activity";
        }

        var age = DateTimeOffset.Now - at;
        if (age.TotalSeconds < 60)
        {
            // A timestamp slightly in the future gives a negative age, which Max clamps to 0s ago.
            return $"{Math.Max(0, (int)age.TotalSeconds)}s ago";
        }
        if (age.TotalMinutes < 60)
        {
            return $"{(int)age.TotalMinutes}m ago";
        }
        // There is no day unit, so two days reads as 48h ago; the casts truncate, so 90 seconds
        // reads as 1m ago.
        return $"{(int)age.TotalHours}h ago";
    }

    public static string Status(WorkerStatus status)
    {
        return status switch
        {
            WorkerStatus.Running => "running",
            WorkerStatus.Finished => "finished",
            WorkerStatus.Failed => "failed",
            _ => "stopped",
        };
    }

    /// <summary>CSS state name, so the status dot and card accent are pure markup.</summary>
    public static string StateClass(Session session)
    {
        // This is the enum name lowercased, so Blocked becomes blocked; renaming an enum member
        // changes the CSS class.
        return session.State.ToString().ToLowerInvariant();
    }

    public static string StateLabel(Session session)
    {
        return session.State switch
        {
            SessionState.Working => "working",
            SessionState.Idle => "done, waiting for a message",
            SessionState.Blocked => session.WaitingFor.Length > 0 ? "waiting on you: " + session.WaitingFor : "waiting on you",
            SessionState.Error => "erroring",
            _ => "ended",
        };
    }

    /// <summary>Deep link into the Claude app, which owns the live session.</summary>
    public static string OpenInClaude(Session session)
    {
        // The host id is escaped so that characters such as & or = cannot break the query string.
        return "claude://code/continue?session=" + Uri.EscapeDataString(session.HostSessionId) + "&source=url_external";
    }

    public static string Step(Step? step)
    {
        return step switch
        {
            null => string.Empty,
            { Kind: StepKind.Tool } => step.ToolName + " " + step.Summary,
            _ => step.Summary,
        };
    }

    /// <summary>What the session is doing right now, without seeing the rest of its plumbing.</summary>
    public static string Latest(Session session)
    {
        return session.LatestStep is { } step ? Step(step) : session.Summary;
    }

    public static string WorkerSummary(Session session)
    {
        var running = session.Workers.Count(worker => worker.Status == WorkerStatus.Running);
        if (session.Workers.Count == 0)
        {
            return "no workers";
        }
        // For example, 5 workers with 2 running gives 2 of 5 workers running, and 5 with none
        // running gives 5 workers, none running.
        return running > 0 ? $"{running} of {session.Workers.Count} workers running" : $"{session.Workers.Count} workers, none running";
    }
}
