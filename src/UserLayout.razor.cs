/*
 * The frame of the sign-in page: an Ant Design Layout whose content is the routed page's Body,
 * without the main menu or the login check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NET6.UI;

/// <summary>
/// 登录页 Wrapper
/// </summary>
public class UserLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<AntDesign.Layout>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<AntDesign.Content>(3);
            layout.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, Body)));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
