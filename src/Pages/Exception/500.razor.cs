/*
 * Renders the page at /exception/500 with the same layout as the not-found page: an Ant Design
 * Result with status and title 500, a subtitle saying something went wrong, and a primary "Back
 * Home" button.
 */
using System.ComponentModel.DataAnnotations;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;

namespace NET6.UI.Pages.Exception;

[Route("/exception/500")]
public class ServerErrorPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::AntDesign.Result>(0);
        __builder.AddAttribute(1, "Status", "500");
        __builder.AddAttribute(2, "Title", "500");
        __builder.AddAttribute(3, "SubTitle", "Sorry, something went wrong.");
        // Extra takes a render fragment, so the button is built by its own nested builder; the
        // markup strings around it add only line breaks and indentation.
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
