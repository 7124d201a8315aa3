/*
 * Stand-in for the AntDesign.ProLayout package's BasicLayout: an Ant Design Layout with the logo,
 * the title from ProSettings and a side menu whose items link to each MenuDataItem's path
 * (children as sub-menus), a header holding RightContentRender, the content, and a footer holding
 * FooterRender.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;
using OneOf;

namespace AntDesign.ProLayout
{
    public class BasicLayout : ComponentBase
    {
        [Inject]
        public IOptions<ProSettings> Settings { get; set; }

        [Parameter]
        public OneOf<string, RenderFragment> Logo { get; set; }

        [Parameter]
        public MenuDataItem[] MenuData { get; set; } = new MenuDataItem[0];

        [Parameter]
        public RenderFragment RightContentRender { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public RenderFragment FooterRender { get; set; }

        /// <summary>
        /// Only ProSettings.Title is read, and the menu is always dark and inline in a fixed
        /// 208-pixel sider; the AntDesign.ProLayout BasicLayout also takes its layout mode,
        /// navigation theme and header options from ProSettings and lets the menu collapse, so
        /// those settings change nothing in this stub.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Layout>(0);
            builder.AddAttribute(1, "Style", "min-height: 100vh;");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<Sider>(3);
                layout.AddAttribute(4, "Width", 208);
                layout.AddAttribute(5, "ChildContent", (RenderFragment)(sider =>
                {
                    sider.OpenElement(6, "div");
                    sider.AddAttribute(7, "style", "height: 64px; padding: 16px; color: #fff; font-size: 16px; white-space: nowrap; overflow: hidden;");
                    Logo.Switch(
                        src =>
                        {
                            sider.OpenElement(8, "img");
                            sider.AddAttribute(9, "src", src);
                            sider.AddAttribute(10, "alt", "logo");
                            sider.AddAttribute(11, "style", "height: 32px; margin-right: 8px;");
                            sider.CloseElement();
                        },
                        fragment => sider.AddContent(12, fragment));
                    sider.AddContent(13, Settings.Value.Title);
                    sider.CloseElement();
                    sider.OpenComponent<Menu>(14);
                    sider.AddAttribute(15, "Theme", MenuTheme.Dark);
                    sider.AddAttribute(16, "Mode", MenuMode.Inline);
                    sider.AddAttribute(17, "ChildContent", (RenderFragment)(menu => BuildMenuItems(menu, MenuData)));
                    sider.CloseComponent();
                }));
                layout.CloseComponent();

                layout.OpenComponent<Layout>(18);
                layout.AddAttribute(19, "ChildContent", (RenderFragment)(main =>
                {
                    main.OpenComponent<Header>(20);
                    main.AddAttribute(21, "Style", "background: #fff; padding: 0 24px; text-align: right;");
                    main.AddAttribute(22, "ChildContent", RightContentRender);
                    main.CloseComponent();
                    main.OpenComponent<Content>(23);
                    main.AddAttribute(24, "Style", "margin: 24px;");
                    main.AddAttribute(25, "ChildContent", ChildContent);
                    main.CloseComponent();
                    main.OpenComponent<Footer>(26);
                    main.AddAttribute(27, "ChildContent", FooterRender);
                    main.CloseComponent();
                }));
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private static void BuildMenuItems(RenderTreeBuilder builder, IEnumerable<MenuDataItem> items)
        {
            foreach (var item in items ?? Enumerable.Empty<MenuDataItem>())
            {
                if (item.Children?.Length > 0)
                {
                    builder.OpenComponent<SubMenu>(0);
                    builder.SetKey(item.Key ?? item.Path);
                    builder.AddAttribute(1, "Key", item.Key ?? item.Path);
                    builder.AddAttribute(2, "Title", item.Name);
                    builder.AddAttribute(3, "ChildContent", (RenderFragment)(sub => BuildMenuItems(sub, item.Children)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MenuItem>(4);
                    builder.SetKey(item.Key ?? item.Path);
                    builder.AddAttribute(5, "Key", item.Key ?? item.Path);
                    builder.AddAttribute(6, "Icon", item.Icon);
                    builder.AddAttribute(7, "RouterLink", item.Path);
                    builder.AddAttribute(8, "ChildContent", (RenderFragment)(link => link.AddContent(9, item.Name)));
                    builder.CloseComponent();
                }
            }
        }
    }
}
