/*
 * Declares two immutable records: a timestamped Step, and a Worker holding its status and optional
 * latest Step.
 */
using System.Text.Json;

namespace SessionViewer.Sessions;

public sealed record Step(
    DateTimeOffset At,
    StepKind Kind,
    string? ToolName,
    string Summary,
    string? Detail,
    string ToolUseId);

public sealed record Worker(
    string AgentId,
    string Description,
    string AgentType,
    string ToolUseId,
    WorkerStatus Status,
    DateTimeOffset LastActivity,
    Step? LatestStep);
