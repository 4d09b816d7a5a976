/*
 * Five values numbered by declaration order, Working 0 to Ended 4; reordering them renumbers them.
 */
namespace SessionViewer.Sessions;

public enum SessionState { Working, Idle, Blocked, Error, Ended }
