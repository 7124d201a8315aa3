/*
 * Renders the page at /exception/404: an Ant Design Result with status and title 404, a short
 * apology as its subtitle, and a primary "Back Home" button placed in the result's Extra slot.
 */
using System.ComponentModel.DataAnnotations;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;

namespace NET6.UI.Pages.Exception;

[Route("/exception/404")]
public class NotFoundPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Every numeric argument is a fixed sequence number that Blazor uses to match frames
        // between renders, so each call site keeps its own constant value.
        __builder.OpenComponent<global::AntDesign.Result>(0);
        __builder.AddAttribute(1, "Status", "404");
        __builder.AddAttribute(2, "Title", "404");
        __builder.AddAttribute(3, "SubTitle", "Sorry, the page you visited does not exist.");
        __builder.AddAttribute(4, "Extra", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(5, "\r\n        ");
            __builder2.OpenComponent<global::AntDesign.Button>(6);
            __builder2.AddAttribute(7, "Type", "primary");
            __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(9, "Back Home");
                }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\r\n    ");
            }
        ));
        __builder.CloseComponent();
    }
}
