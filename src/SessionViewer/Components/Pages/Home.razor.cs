/*
 * Maps the root URL to the Overview component and renders nothing else; its layout comes from the
 * router's default.
 */
using Microsoft.AspNetCore.Components;
using SessionViewer.Components.Layout;
using SessionViewer.Components.Shared;

namespace SessionViewer.Components.Pages;

[Route(@"/")]
public class Home : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::SessionViewer.Components.Shared.Overview>(0);
        __builder.CloseComponent();
    }
}
