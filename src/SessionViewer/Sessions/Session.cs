/*
 * Holds what is shown for one session, including its state, host, latest step, summary, workers
 * and transcript path.
 */
using System;
using System.Collections.Generic;

namespace SessionViewer.Sessions;

public sealed record Session(
    string SessionId,
    string Title,
    bool IsLive,
    SessionState State,
    string HostSessionId,
    string WaitingFor,
    DateTimeOffset LastActivity,
    Step? LatestStep,
    string Summary,
    IReadOnlyList<Worker> Workers,
    string TranscriptPath)
{
    public bool IsProjectThread { get; init; }
}
