/*
 * The account settings page at /account/settings, reached from the header's settings link. It
 * shows the basic settings (nickname and avatar) and the security settings (password change) as
 * two tabs.
 */
using AntDesign;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NET6.UI.Pages.Account.Settings
{
    /// <summary>
    /// The Route attribute is what lets the router open this component for the header's relative
    /// "account/settings" link; without it the class could only be placed inside other markup.
    /// </summary>
    [Route("/account/settings")]
    public class AccountSettings : ComponentBase
    {
        /// <summary>
        /// PageContainer supplies the heading, and a white padded div holds a Tabs component with
        /// two panes; each pane's Key names it, and with no active key given the first pane, Basic
        /// Settings, opens first.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageContainer>(0);
            builder.AddAttribute(1, "Title", "Account Settings");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenElement(3, "div");
                container.AddAttribute(4, "style", "background: #fff; padding: 8px 24px 24px;");
                container.OpenComponent<Tabs>(5);
                container.AddAttribute(6, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<TabPane>(7);
                    tabs.AddAttribute(8, "Key", "base");
                    tabs.AddAttribute(9, "Tab", "Basic Settings");
                    tabs.AddAttribute(10, "ChildContent", (RenderFragment)(pane =>
                    {
                        // BaseView and SecurityView are opened with no attributes, so what each
                        // pane shows comes only from those components themselves.
                        pane.OpenComponent<BaseView>(11);
                        pane.CloseComponent();
                    }));
                    tabs.CloseComponent();

                    tabs.OpenComponent<TabPane>(12);
                    tabs.AddAttribute(13, "Key", "security");
                    tabs.AddAttribute(14, "Tab", "Security Settings");
                    tabs.AddAttribute(15, "ChildContent", (RenderFragment)(pane =>
                    {
                        pane.OpenComponent<SecurityView>(16);
                        pane.CloseComponent();
                    }));
                    tabs.CloseComponent();
                }));
                container.CloseComponent();
                // Closes run in reverse of the opens: the Tabs component is closed before the div
                // that holds it, and each frame kind has its own close call.
                container.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
