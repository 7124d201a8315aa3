/*
 * Renders the page at /exception/500 with the same layout as the not-found page: an Ant Design
 * Result with status and title 500, a subtitle saying something went wrong, and a primary "Back
 * Home" button.
 */
using System.ComponentModel.DataAnnotations;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NET6.UI.Pages.Exception;

[Route("/exception/500")]
public class ServerErrorPage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.Result>(0);
        builder.AddAttribute(1, "Status", "500");
        builder.AddAttribute(2, "Title", "500");
        builder.AddAttribute(3, "SubTitle", "Sorry, something went wrong.");
        // Extra takes a render fragment, so the button is built by its own nested builder; the
        // markup strings around it add only line breaks and indentation.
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
