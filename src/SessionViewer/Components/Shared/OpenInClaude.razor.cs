using System.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SessionViewer.Sessions;

namespace SessionViewer.Components.Shared;

/// <summary>
/// Hands focus to the native Claude app at the session as you opened it there.
///
/// The link is the documented claude:// scheme. A plain anchor did nothing, because Photino cannot
/// navigate outside its own window and link behaviour is not hooked,
/// so this goes through Process.Start, which is what lets macOS run the registered handler.
/// </summary>
public class OpenInClaude : ComponentBase
{
    /// <summary>The session whose Claude app thread this opens.</summary>
    [Parameter, EditorRequired]
    public Session Session { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Only sessions whose host id starts with "local_" get the button; any other renders
        // nothing.
        if (Session.HostSessionId.StartsWith("local_", StringComparison.Ordinal))
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", "open-in-claude");
            __builder.AddAttribute(2, "title", "Open in the Claude app");
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
            // Stops the click from also reaching whatever element contains the button.
            __builder.AddEventStopPropagationAttribute(4, "onclick", true);
            __builder.AddMarkupContent(5, "Open in Claude ↗");
            __builder.CloseElement();
        }
    }

    /// <summary>Opens the session in the app that owns it.</summary>
    private void Open()
    {
        // UseShellExecute lets the OS hand the URL to its registered handler; without it
        // Process.Start would try to run the URL as a program.
        var info = new ProcessStartInfo(Format.OpenInClaude(Session)) { UseShellExecute = true };
        // Disposing releases only the process handle; the opened app keeps running.
        using var _ = Process.Start(info);
    }
}
