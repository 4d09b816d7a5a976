/*
 * Sets up and starts a Photino Blazor desktop window whose singleton services read session data
 * from the user's ~/.claude folder and Claude's app-data folder. SessionCatalog is created by a
 * factory, so it gets the same TranscriptCache, AppSessionRecords and ProjectThreads instances as
 * the rest of the container. The CatalogRefresher loop starts before the window runs. It is
 * cancelled and waited on once the window closes.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Photino.Blazor;
using SessionViewer.Components;
using SessionViewer.Sessions;

namespace SessionViewer;

internal static class Program
{
    /// <summary>
    /// On Windows, STAThread puts the main thread in a single-threaded COM apartment, which native
    /// window hosting generally needs.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // Resolve relative paths against the executable's directory, not the
        // working directory the process happened to start in.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        var builder = PhotinoBlazorAppBuilder.CreateDefault(args);

        // The transcripts live in the user profile under ~/.claude.
        var claudeRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude");

        builder.Services.AddLogging();
        builder.Services.AddSingleton<TranscriptCache>();
        // The folder path is worked out once at startup and the instance is registered as is.
        builder.Services.AddSingleton(new AppSessionRecords(Path.Combine(
            ClaudeAppDataFolder(), "claude-code-sessions")));
        builder.Services.AddSingleton(new ProjectThreads(
            Path.Combine(claudeRoot, "companion", "threads")));
        builder.Services.AddSingleton(services => new SessionCatalog(
            claudeRoot,
            services.GetRequiredService<TranscriptCache>(),
            services.GetRequiredService<AppSessionRecords>(),
            services.GetRequiredService<ProjectThreads>()));
        builder.Services.AddSingleton<CatalogRefresher>();

        builder.RootComponents.Add<Routes>("app");

        var app = builder.Build();

        app.MainWindow
            .SetTitle("Claude Companion")
            .SetSize(1400, 900)
            .Center()
            .SetLogVerbosity(0);

        // macOS gets no icon file here. Windows loads the .ico and other platforms the .png, both
        // from the output folder.
        if (!OperatingSystem.IsMacOS())
        {
            app.MainWindow.SetIconFile(Path.Combine(AppContext.BaseDirectory,
                OperatingSystem.IsWindows() ? "icon.ico" : "icon.png"));
        }

        // The refresher runs in the background until the window closes.
        using var cts = new CancellationTokenSource();
        var refresher = app.Services.GetRequiredService<CatalogRefresher>().RunAsync(cts.Token);

        // Run blocks until the main window closes.
        app.Run();

        cts.Cancel();
        // Main blocks until the refresher task ends, so the process does not exit mid-refresh.
        refresher.Wait();
    }

    // Claude's per-user data folder:
    // %APPDATA%\Claude on Windows, ~/Library/Application Support/Claude on macOS.
    private static string ClaudeAppDataFolder() => OperatingSystem.IsMacOS()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Library", "Application Support", "Claude")
        : Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Claude");
}
