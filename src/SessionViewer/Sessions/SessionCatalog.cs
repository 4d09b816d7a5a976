using System.Text.Json;

namespace SessionViewer.Sessions;

/// <summary>
/// Today's sessions, read from the CLI's transcripts under ~/.claude/projects and joined with the
/// desktop app's records and the Project threads. Each refresh swaps in a whole new snapshot, so a
/// page reading <see cref="Snapshot"/> never sees a half-built list.
/// </summary>
public sealed class SessionCatalog
{
    /// <summary>How far back a transcript's last write may lie and still be in today's list.</summary>
    private static readonly TimeSpan Window = TimeSpan.FromHours(24);

    /// <summary>Tools that stop the session until the user answers them.</summary>
    private static readonly string[] BlockingTools = ["AskUserQuestion", "ExitPlanMode"];

    private readonly string _projectsFolder;
    private readonly TranscriptCache _transcripts;
    private readonly AppSessionRecords _appSessions;
    private readonly ProjectThreads _threads;

    public SessionCatalog(string claudeRoot, TranscriptCache transcripts, AppSessionRecords appSessions, ProjectThreads threads)
    {
        _projectsFolder = Path.Combine(claudeRoot, "projects");
        _transcripts = transcripts;
        _appSessions = appSessions;
        _threads = threads;
    }

    /// <summary>The latest refresh; empty until the first one lands.</summary>
    public CatalogSnapshot Snapshot { get; private set; } = CatalogSnapshot.Empty;

    /// <summary>Raised off the render thread after each refresh has replaced the snapshot.</summary>
    public event Action? Changed;

    /// <summary>Rescans the transcripts; an IOException is left to the caller, which retries.</summary>
    public void Refresh()
    {
        var now = DateTimeOffset.Now;
        var since = (now - Window).UtcDateTime;
        var records = _appSessions.Read();
        var threads = _threads.Read();
        var sessions = new List<Session>();
        // No projects folder yet means the CLI has not run, so there are no sessions.
        if (Directory.Exists(_projectsFolder))
        {
            foreach (var project in Directory.EnumerateDirectories(_projectsFolder))
            {
                // Top level only: the workers' transcripts sit in subfolders and are not sessions.
                foreach (var path in Directory.EnumerateFiles(project, "*.jsonl", SearchOption.TopDirectoryOnly))
                {
                    if (File.GetLastWriteTimeUtc(path) > since)
                    {
                        sessions.Add(ReadSession(path, records, threads));
                    }
                }
            }
        }

        Snapshot = new CatalogSnapshot(sessions.OrderByDescending(session => session.LastActivity).ToList(), now);
        Changed?.Invoke();
    }

    /// <summary>The session's own steps, or with an agent id that worker's steps.</summary>
    public IReadOnlyList<Step> ReadSteps(Session session, string? agentId)
    {
        var path = agentId is null
            ? session.TranscriptPath
            : Path.Combine(SubagentsFolder(session.TranscriptPath), $"agent-{agentId}.jsonl");
        // Steps is immutable, so the list handed back stays as it is while the cache reads on.
        return _transcripts.Read(path, state => state.Steps);
    }

    private Session ReadSession(
        string path,
        IReadOnlyDictionary<string, AppSessionRecord> records,
        IReadOnlyDictionary<string, ProjectThread> threads)
    {
        var sessionId = Path.GetFileNameWithoutExtension(path);
        var record = records.GetValueOrDefault(sessionId);
        var thread = record is null ? null : threads.GetValueOrDefault(record.ThreadSessionId);
        // The Claude app owns a live session; once it archives the record, the session has ended.
        var isLive = record is { IsArchived: false };
        // The workers are read first: the session's callback below holds the cache's lock.
        var workers = ReadWorkers(path);

        return _transcripts.Read(path, state =>
        {
            var latest = state.Steps.LastOrDefault();
            var waitingFor = "";
            SessionState sessionState;
            if (!isLive)
            {
                sessionState = SessionState.Ended;
            }
            else if (state.IsErroring)
            {
                sessionState = SessionState.Error;
            }
            else if (latest is { Kind: StepKind.Tool } && !state.AnsweredToolUseIds.Contains(latest.ToolUseId)
                && BlockingTools.Contains(latest.ToolName))
            {
                sessionState = SessionState.Blocked;
                waitingFor = latest.ToolName!;
            }
            else
            {
                sessionState = latest is null or { Kind: StepKind.Text } ? SessionState.Idle : SessionState.Working;
            }

            var title = new[] { state.CustomTitle, thread?.Title, record?.Title, state.AiTitle }
                .FirstOrDefault(candidate => !string.IsNullOrEmpty(candidate)) ?? sessionId;

            return new Session(
                sessionId,
                title,
                isLive,
                sessionState,
                record?.HostSessionId ?? "",
                waitingFor,
                state.LastActivity,
                latest,
                record?.Summary ?? "",
                workers.Select(worker => worker with { Status = WorkerStatusOf(worker, state, isLive) })
                    .OrderByDescending(worker => worker.LastActivity)
                    .ToList(),
                path)
            {
                IsProjectThread = thread is { IsResolved: false },
            };
        });
    }

    /// <summary>The session's workers, each with its status still to be settled from the session.</summary>
    private List<Worker> ReadWorkers(string sessionPath)
    {
        var folder = SubagentsFolder(sessionPath);
        if (!Directory.Exists(folder))
        {
            return [];
        }

        var workers = new List<Worker>();
        foreach (var path in Directory.EnumerateFiles(folder, "agent-*.jsonl"))
        {
            var agentId = Path.GetFileNameWithoutExtension(path)["agent-".Length..];
            var (description, agentType, toolUseId) = ReadMeta(Path.Combine(folder, $"agent-{agentId}.meta.json"));
            var (lastActivity, latest) = _transcripts.Read(path, state => (state.LastActivity, state.Steps.LastOrDefault()));
            workers.Add(new Worker(
                agentId,
                description.Length > 0 ? description : agentId,
                agentType,
                toolUseId,
                WorkerStatus.Running,
                lastActivity,
                latest));
        }
        return workers;
    }

    /// <summary>The worker's description, type and starting tool call; "" for what the meta file lacks.</summary>
    private static (string Description, string AgentType, string ToolUseId) ReadMeta(string path)
    {
        if (!File.Exists(path))
        {
            return ("", "", "");
        }
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            var root = document.RootElement;
            return (
                AppSessionRecords.GetStringOrNull(root, "description") ?? "",
                AppSessionRecords.GetStringOrNull(root, "agentType") ?? "",
                AppSessionRecords.GetStringOrNull(root, "toolUseId") ?? "");
        }
        catch (JsonException)
        {
            // A meta file caught half-written reads as none until the next refresh.
            return ("", "", "");
        }
    }

    private static WorkerStatus WorkerStatusOf(Worker worker, TranscriptState session, bool isLive)
    {
        // The worker's own report back to the session is the surest word on how it ended.
        if (session.TaskNotifications.TryGetValue(worker.AgentId, out var notification))
        {
            return notification.Status switch
            {
                "completed" => WorkerStatus.Finished,
                "failed" => WorkerStatus.Failed,
                _ => WorkerStatus.Stopped,
            };
        }
        if (session.AnsweredToolUseIds.Contains(worker.ToolUseId) && worker.LatestStep is { Kind: StepKind.Text })
        {
            return WorkerStatus.Finished;
        }
        return isLive ? WorkerStatus.Running : WorkerStatus.Stopped;
    }

    /// <summary>A session's workers keep their transcripts in a folder named after the session.</summary>
    private static string SubagentsFolder(string sessionPath) => Path.Combine(
        Path.GetDirectoryName(sessionPath)!, Path.GetFileNameWithoutExtension(sessionPath), "subagents");
}
