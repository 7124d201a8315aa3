/*
 * The Router scans the Program assembly for routable pages. A matched page is rendered through
 * RouteView, with BasicLayout as its default layout. Any other address shows a short not-found
 * message inside the same BasicLayout. An AntContainer is rendered after the router as a sibling
 * and acts as the host for Ant Design overlays such as messages and modals.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using AntDesign;
using AntDesign.ProLayout;
using NET6.UI.Components;

namespace NET6.UI;

public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddAttribute(1, "AppAssembly", typeof(Program).Assembly);
        builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddAttribute(4, "RouteData", routeData);
            // Pages that declare no layout of their own get BasicLayout, and with it the
            // stored-token and authentication checks.
            found.AddAttribute(5, "DefaultLayout", typeof(BasicLayout));
            found.CloseComponent();
        }));
        builder.AddAttribute(6, "NotFound", (RenderFragment)(notFound =>
        {
            notFound.OpenComponent<LayoutView>(7);
            notFound.AddAttribute(8, "Layout", typeof(BasicLayout));
            notFound.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(10, "<p>Sorry, there's nothing at this address.</p>")));
            notFound.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenComponent<AntContainer>(11);
        builder.CloseComponent();
    }
}
