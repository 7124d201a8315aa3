/*
 * Stand-ins for the AntDesign.ProLayout package's smaller views, written from the app's calls: the
 * footer with its links and copyright line, the page container with its breadcrumb and title
 * above the page's content, and the settings drawer, which the app places but never configures,
 * so it renders nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AntDesign.ProLayout
{
    public class FooterView : ComponentBase
    {
        [Parameter]
        public string Copyright { get; set; }

        [Parameter]
        public LinkItem[] Links { get; set; } = new LinkItem[0];

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "text-align: center;");
            foreach (var link in Links ?? new LinkItem[0])
            {
                builder.OpenElement(2, "a");
                builder.SetKey(link.Key);
                builder.AddAttribute(3, "href", link.Href);
                builder.AddAttribute(4, "target", link.BlankTarget ? "_blank" : "_self");
                builder.AddAttribute(5, "style", "margin: 0 8px;");
                builder.AddContent(6, link.Title);
                builder.CloseElement();
            }
            builder.OpenElement(7, "div");
            builder.AddContent(8, "Copyright © " + Copyright);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    public class PageContainer : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public RenderFragment Breadcrumb { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-container");
            builder.AddContent(2, Breadcrumb);
            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, "style", "margin-top: 8px;");
            builder.AddContent(5, Title);
            builder.CloseElement();
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }
    }

    public class SettingDrawer : ComponentBase
    {
    }
}
