/*
 * Renders the page at /exception/404: an Ant Design Result with status and title 404, a short
 * apology as its subtitle, and a primary "Back Home" button placed in the result's Extra slot.
 */
using System.ComponentModel.DataAnnotations;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NET6.UI.Pages.Exception;

[Route("/exception/404")]
public class NotFoundPage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every numeric argument is a fixed sequence number that Blazor uses to match frames
        // between renders, so each call site keeps its own constant value.
        builder.OpenComponent<AntDesign.Result>(0);
        builder.AddAttribute(1, "Status", "404");
        builder.AddAttribute(2, "Title", "404");
        builder.AddAttribute(3, "SubTitle", "Sorry, the page you visited does not exist.");
        builder.AddAttribute(4, "Extra", (RenderFragment)((extra) => {
            extra.AddMarkupContent(5, "\r\n        ");
            extra.OpenComponent<AntDesign.Button>(6);
            extra.AddAttribute(7, "Type", "primary");
            extra.AddAttribute(8, "ChildContent", (RenderFragment)((button) => {
                button.AddContent(9, "Back Home");
                }
            ));
            extra.CloseComponent();
            extra.AddMarkupContent(10, "\r\n    ");
            }
        ));
        builder.CloseComponent();
    }
}
