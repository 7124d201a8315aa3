/*
 * Wraps a routed page's Body in an Ant Design Layout, all inside a plain div. An empty header sits
 * above the Body and an empty footer below it. Pages that use it get this simple frame without the
 * main menu or the login check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NET6.UI.Helpers;
using System.Net.Http.Json;
using AntDesign;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components.Forms;
using OneOf;
using Microsoft.JSInterop;
using NET6.UI.Services.Auth;

namespace NET6.UI;

/// <summary>
/// 首页 Wrapper
/// </summary>
public class HomeLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<AntDesign.Layout>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(layout =>
        {
            // Header and Footer are opened and closed with no attributes, so they render empty;
            // only Content carries the page Body.
            layout.OpenComponent<AntDesign.Header>(3);
            layout.CloseComponent();
            layout.OpenComponent<AntDesign.Content>(4);
            layout.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, Body)));
            layout.CloseComponent();
            layout.OpenComponent<AntDesign.Footer>(7);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
