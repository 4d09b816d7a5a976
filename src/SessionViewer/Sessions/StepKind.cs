/*
 * Three values numbered by declaration order: Prompt 0, Text 1, Tool 2.
 */
namespace SessionViewer.Sessions;

public enum StepKind { Prompt, Text, Tool }
