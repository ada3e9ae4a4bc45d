/*
 * Renders a Router over this assembly. A matched route renders its page through RouteView, and an
 * unmatched URL shows only a link to Play.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace lantato;
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The integer arguments are render-tree sequence numbers. They stay fixed per call site so
        // Blazor can diff renders.
        __builder.OpenComponent<Router>(0);
        __builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
        __builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => __builder2 =>
        {
            __builder2.OpenComponent<RouteView>(3);
            __builder2.AddAttribute(4, "RouteData", routeData);
            __builder2.CloseComponent();
        }));
        __builder.AddAttribute(5, "NotFound", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(6, "<a href=\"Play\">Play</a>");
        }));
        __builder.CloseComponent();
    }
}
