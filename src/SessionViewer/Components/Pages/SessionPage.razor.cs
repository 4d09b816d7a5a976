/*
 * Serves both session URLs and hands the route values straight to TranscriptView, which does all
 * of the rendering.
 */
using Microsoft.AspNetCore.Components;
using SessionViewer.Components.Layout;
using SessionViewer.Components.Shared;

namespace SessionViewer.Components.Pages;

/// <summary>
/// Both templates share one component, so moving between a session and one of its workers keeps
/// this instance and only changes its parameters.
/// </summary>
[Route(@"/session/{SessionId}")]
[Route(@"/session/{SessionId}/worker/{AgentId}")]
public class SessionPage : ComponentBase
{
    /// <summary>The session to show.</summary>
    [Parameter]
    public string SessionId { get; set; } = default!;

    /// <summary>The worker to show inside the session, if one was picked.</summary>
    [Parameter]
    public string? AgentId { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::SessionViewer.Components.Shared.TranscriptView>(0);
        __builder.AddComponentParameter(1, "SessionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(SessionId));
        // On the plain session route AgentId is null; the ! only silences the nullable warning, so
        // TranscriptView receives null.
        __builder.AddComponentParameter(2, "AgentId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(AgentId!));
        __builder.CloseComponent();
    }
}
