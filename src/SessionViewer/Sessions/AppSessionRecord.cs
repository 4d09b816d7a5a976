namespace SessionViewer.Sessions;

/// <summary>
/// A session record kept by the desktop app in its
/// <c>claude-code-sessions</c> data folder.
/// </summary>
public sealed record AppSessionRecord(
    string Title,
    string ThreadSessionId,
    string HostSessionId,
    string Cwd,
    bool IsArchived,
    string Summary);
