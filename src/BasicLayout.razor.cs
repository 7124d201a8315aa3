/*
 * This is the main page frame. On first initialization it reads the stored auth token and asks the
 * auth service whether the user is authenticated, sending the browser to the login page if either
 * check fails. It also loads the side menu from a static JSON file. The render tree hands the
 * menu, a right-hand header area, the page Body and a footer to the Pro layout, with a settings
 * drawer rendered beside it.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AntDesign;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using NET6.UI.Components;
using NET6.UI.Helpers;
using NET6.UI.Services.Auth;
using OneOf;
using MenuItem = AntDesign.MenuItem;

namespace NET6.UI;

public class BasicLayout : LayoutComponentBase
{
    [Inject]
    public HttpClient HttpClient { get; set; }

    [Inject]
    private MessageService _Message { get; set; }

    [Inject]
    private IAuthService _authService { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    private MenuDataItem[] _menuData = new MenuDataItem[0];

    public LinkItem[] Links { get; set; } = new LinkItem[0];

    protected override async Task OnInitializedAsync()
    {
        var storage = new LocalStorageHelper(JSRuntime);
        // A missing or empty token counts as logged out. NavigateTo starts the navigation, but
        // this method keeps running, so the menu fetch and the service check below still execute.
        if (string.IsNullOrEmpty(await storage.GetLocalStorage("authToken")))
        {
            navigationManager.NavigateTo("user/login");
        }
        await base.OnInitializedAsync();
        // The path is relative to the HttpClient base address set in Program, so the file is
        // fetched from the app's own host.
        _menuData = await HttpClient.GetFromJsonAsync<MenuDataItem[]>("data/menu.json");
        if (!await _authService.IsUserAuthenticated())
        {
            navigationManager.NavigateTo("user/login");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.ProLayout.BasicLayout>(0);
        builder.AddAttribute(1, "Logo", (OneOf<string, RenderFragment>)"https://gw.alipayobjects.com/zos/rmsportal/KDpgvguMpGfqaHPjicRK.svg");
        // Until the fetch completes, the layout renders with the empty array set at
        // initialization, so the menu starts out blank.
        builder.AddAttribute(2, "MenuData", _menuData);
        builder.AddAttribute(3, "RightContentRender", (RenderFragment)(right =>
        {
            right.OpenComponent<Components.RightContent>(4);
            right.CloseComponent();
        }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, Body)));
        builder.AddAttribute(7, "FooterRender", (RenderFragment)(footer =>
        {
            footer.OpenComponent<AntDesign.ProLayout.FooterView>(8);
            footer.AddAttribute(9, "Copyright", "2021 Certificate System");
            footer.AddAttribute(10, "Links", Links);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.ProLayout.SettingDrawer>(11);
        builder.CloseComponent();
    }
}
