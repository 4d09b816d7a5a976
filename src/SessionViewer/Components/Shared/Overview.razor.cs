/*
 * Renders the home page list: one SessionCard for each Project thread in the catalog's current
 * snapshot. CatalogComponent redraws it whenever a new scan lands.
 */
using SessionViewer.Sessions;

namespace SessionViewer.Components.Shared;

public class Overview : CatalogComponent
{
    /// <summary>Only the Project threads. Everything else was a background session.</summary>
    private IEnumerable<Session> Threads => Catalog.Snapshot.Sessions.Where(session => session.IsProjectThread);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h1 class=\"page-title\">All sessions</h1>");
        // Threads filters lazily, so Any and the loop below each walk the current snapshot anew.
        if (!Threads.Any())
        {
            // The empty message sits above the cards container, which is still rendered, just with
            // no children.
            __builder.AddMarkupContent(1, "<p class=\"muted\">No open Project threads.</p>");
        }
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "cards");
        foreach (var session in Threads)
        {
            __builder.OpenComponent<global::SessionViewer.Components.Shared.SessionCard>(4);
            __builder.AddComponentParameter(5, "Session", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SessionViewer.Sessions.Session>(session));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }
}
