/*
 * Drives SessionCatalog.Refresh from a two-second PeriodicTimer, logging IOExceptions as warnings
 * and trying again on the next tick.
 */
using Microsoft.Extensions.Logging;

namespace SessionViewer.Sessions;

// Keeps the catalog current: refreshes it at once, then on every tick
// until stopped.
public sealed class CatalogRefresher
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);

    private readonly SessionCatalog _catalog;
    private readonly ILogger<CatalogRefresher> _logger;

    public CatalogRefresher(SessionCatalog catalog, ILogger<CatalogRefresher> logger)
    {
        _catalog = catalog;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken stop)
    {
        using var timer = new PeriodicTimer(Interval);
        try
        {
            // do-while runs the first refresh before any wait; cancelling the token ends
            // WaitForNextTickAsync, and the outer catch swallows that so RunAsync completes
            // normally.
            do
            {
                try
                {
                    _catalog.Refresh();
                }
                catch (IOException ex)
                {
                    // Only IOException is caught here; any other exception ends the loop.
                    _logger.LogWarning(ex, "Refresh failed; the next tick tries again");
                }
            }
            while (await timer.WaitForNextTickAsync(stop));
        }
        catch (OperationCanceledException)
        {
        }
    }
}
