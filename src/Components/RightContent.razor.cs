/*
 * The right-hand part of the main frame's header. It shows the signed-in user's avatar and
 * nickname from the "loginUser" record that the login page stores, a link to the account
 * settings page, and a logout that removes the stored tokens and the user record and goes to the
 * login page.
 */
using AntDesign;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NET6.Domain.ViewModels;

namespace NET6.UI.Components
{
    public class RightContent : ComponentBase
    {
        [Inject]
        public ILocalStorageService _LocalStorageService { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Starts as an empty LoginView because Blazor renders once while OnInitializedAsync is
        /// still awaiting storage, and BuildRenderTree reads Avatar and Nickname from it on that
        /// first render.
        /// </summary>
        private LoginView _currentUser = new LoginView();

        protected override async Task OnInitializedAsync()
        {
            // GetItemAsync gives null when no "loginUser" item is stored, and the ?? then keeps an
            // empty view, so the header renders with no nickname instead of failing on a null
            // user.
            _currentUser = await _LocalStorageService.GetItemAsync<LoginView>("loginUser") ?? new LoginView();
        }

        /// <summary>
        /// The three removals are awaited in turn before NavigateTo, so the tokens and the user
        /// record are all gone when the login page loads; removing a key that is not there does
        /// nothing.
        /// </summary>
        private async Task Logout()
        {
            await _LocalStorageService.RemoveItemAsync("authToken");
            await _LocalStorageService.RemoveItemAsync("refreshToken");
            await _LocalStorageService.RemoveItemAsync("loginUser");
            NavigationManager.NavigateTo("/user/login");
        }

        /// <summary>
        /// The sequence numbers 0 to 25 each mark one call site and must stay fixed there, because
        /// Blazor's diff pairs frames across renders by them; new markup takes new numbers rather
        /// than shifting the old ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Space>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<SpaceItem>(2);
                space.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Avatar>(4);
                    item.AddAttribute(5, "Size", "small");
                    item.AddAttribute(6, "Src", _currentUser.Avatar);
                    item.AddAttribute(7, "Icon", "user");
                    item.CloseComponent();
                    item.OpenElement(8, "span");
                    item.AddAttribute(9, "class", "nickname");
                    // The leading space parts the nickname from the avatar; with the empty view
                    // the span holds only that space.
                    item.AddContent(10, " " + _currentUser.Nickname);
                    item.CloseElement();
                }));
                space.CloseComponent();

                space.OpenComponent<SpaceItem>(11);
                space.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(13, "a");
                    // A relative href, so the browser resolves it against the page's base URI; it
                    // reaches the /account/settings route when that base is the site root.
                    item.AddAttribute(14, "href", "account/settings");
                    item.OpenComponent<Icon>(15);
                    item.AddAttribute(16, "Type", "setting");
                    item.CloseComponent();
                    item.AddContent(17, " Settings");
                    item.CloseElement();
                }));
                space.CloseComponent();

                space.OpenComponent<SpaceItem>(18);
                space.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(20, "a");
                    item.AddAttribute(21, "class", "logout");
                    // Created with this as receiver, so Blazor awaits Logout's task when the link
                    // is clicked and re-renders this component afterwards.
                    item.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
                    item.OpenComponent<Icon>(23);
                    item.AddAttribute(24, "Type", "logout");
                    item.CloseComponent();
                    item.AddContent(25, " Logout");
                    item.CloseElement();
                }));
                space.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
