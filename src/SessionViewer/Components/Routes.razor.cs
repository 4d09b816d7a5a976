/*
 * Sets up client-side routing: the Router finds each component in the Program assembly that
 * carries a Route attribute. It renders a matched page inside MainLayout and shows a short message
 * inside the same layout for any URL that nothing matches.
 */
using Microsoft.AspNetCore.Components;
using SessionViewer.Components.Layout;

namespace SessionViewer.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
        // Only components in this assembly are scanned, so a page defined in another assembly
        // would fall through to NotFound.
        __builder.AddComponentParameter(1, "AppAssembly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(Program).Assembly));
        __builder.AddAttribute(2, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder2) => {
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(3);
            __builder2.AddComponentParameter(4, "RouteData", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
            // DefaultLayout applies only to pages that declare no layout of their own, such as
            // Home and SessionPage.
            __builder2.AddComponentParameter(5, "DefaultLayout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::SessionViewer.Components.Layout.MainLayout)));
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(6, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // On a miss no RouteView runs, so LayoutView applies MainLayout by hand to keep the
            // sidebar around the message.
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(7);
            __builder2.AddComponentParameter(8, "Layout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::SessionViewer.Components.Layout.MainLayout)));
            __builder2.AddAttribute(9, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(10, "<p class=\"muted\">Nothing here.</p>");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }
}
