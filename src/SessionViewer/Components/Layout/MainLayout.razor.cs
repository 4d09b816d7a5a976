/*
 * Frames every routed page: a shell div holds the Sidebar next to a main element that receives the
 * page as Body. After it comes the blazor-error-ui block, which the Blazor script reveals when an
 * unhandled error occurs.
 */
using Microsoft.AspNetCore.Components;
using SessionViewer.Components.Shared;

namespace SessionViewer.Components.Layout;

public class MainLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "shell");
        __builder.OpenComponent<global::SessionViewer.Components.Shared.Sidebar>(2);
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n    ");
        __builder.OpenElement(4, "main");
        __builder.AddAttribute(5, "class", "main");
        // Body is the page the router matched, passed in by RouteView through its DefaultLayout.
        __builder.AddContent(6, Body);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n\n");
        __builder.AddMarkupContent(8, "<div id=\"blazor-error-ui\" data-nosnippet>\n    An unhandled error has occurred.\n    <a href=\".\" class=\"reload\">Reload</a>\n    <span class=\"dismiss\">x</span></div>");
    }
}
