/*
 * Four values numbered by declaration order, Running 0 to Stopped 3; reordering them renumbers
 * them.
 */
namespace SessionViewer.Sessions;

public enum WorkerStatus { Running, Finished, Failed, Stopped }
