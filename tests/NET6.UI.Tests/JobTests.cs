/*
 * One short test a job, through the app's own pages and services against the hosted API.
 */
using AntDesign;
using AngleSharp.Dom;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Pages.Account.Settings;
using NET6.UI.Pages.Cert;
using NET6.UI.Pages.Cert.CertList;
using NET6.UI.Pages.Exception;
using NET6.UI.Pages.SysUser.UserList;
using NET6.UI.Pages.User;
using NET6.UI.Services.CategoryService;
using NET6.UI.Services.CertService;
using Xunit;

namespace NET6.UI.Tests;

/// <summary>
/// Drives each main job of the app end to end in bUnit. Pages render with the services
/// AppTestContext registers, so every click ends in a real request to the API hosted in the test
/// process. Results are read back from the rendered markup, the in-memory Storage and the
/// NavigationManager's Uri. Private helpers type into inputs, find buttons by their label, open
/// modals and read a table's first column. Most tests call SignIn before rendering, so a token is
/// already stored. Each test gets a fresh API and empty storage, so it only asserts on data it adds
/// itself.
/// </summary>
public class JobTests : AppTestContext
{
    /// <summary>
    /// Sends input, then change, then blur, finding the element again before each event. A
    /// re-render after one event can replace the node an earlier Find returned. Firing all three
    /// reaches a field whichever of these events it reacts to.
    /// </summary>
    private static void Type<TComponent>(IRenderedComponent<TComponent> cut, string selector, string text) where TComponent : IComponent
    {
        cut.Find(selector).Input(text);
        cut.Find(selector).Change(text);
        cut.Find(selector).Blur();
    }

    /// <summary>
    /// Labels are compared after trimming, because icons and whitespace surround the text. The
    /// scope is a CSS prefix, so ".ant-modal" limits the search to buttons inside a modal. First
    /// throws when nothing matches, which fails the test or makes a surrounding wait retry.
    /// </summary>
    private static IElement Button(IRenderedComponent<IComponent> cut, string text, string scope = "") =>
        cut.FindAll(scope + " button").First(b => b.TextContent.Trim() == text);

    /// <summary>
    /// The click and the check share one WaitForAssertion, so the click is repeated until a modal
    /// input appears. This covers a page whose Add button is not rendered yet when the first
    /// attempt runs.
    /// </summary>
    private static void OpenModal(IRenderedComponent<IComponent> cut, string button) => cut.WaitForAssertion(() =>
    {
        Button(cut, button).Click();
        Assert.NotEmpty(cut.FindAll(".ant-modal input"));
    });

    /// <summary>
    /// Gives the trimmed first cell of every body row, in page order, so an array comparison checks
    /// both content and row order.
    /// </summary>
    private static string[] FirstCells(IRenderedComponent<IComponent> cut) =>
        cut.FindAll("tbody tr td:first-child").Select(c => c.TextContent.Trim()).ToArray();

    /// <summary>
    /// The body is plain text, so everything else in the markup, such as the menu, user name,
    /// footer or a redirect, comes from BasicLayout itself.
    /// </summary>
    private IRenderedComponent<IComponent> RenderFrame() =>
        Render<BasicLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => b.AddContent(0, "page body"))));

    /// <summary>
    /// Adds the certificate through ICertService, not the page. The number "C05" gives owner "Owner
    /// C05", id "ID-C05" and an expiry one year after issue. Scanned certificates get a one-path
    /// JSON array in CertUir; unscanned ones get null.
    /// </summary>
    private Task AddCert(string no, string categoryId, DateTime issued, bool searchable = true, bool scanned = true) =>
        Get<ICertService>().AddCert(new CertDto
        {
            CertNo = no, CertCategoryId = categoryId, OwnerName = "Owner " + no, OwnerId = "ID-" + no,
            IssueDate = issued, ExpireDate = issued.AddYears(1), Searchable = searchable, CertUir = scanned ? "[\"/upload/default/" + no + ".png\"]" : null
        });

    [Fact]
    public void SignInShowsTheApiMessageOnAWrongPasswordAndOnTheRightOneStoresTheTokenAndReturns()
    {
        // The encoded returnUrl is /admin/cert/cert-list, the address the last assertion expects
        // after a good sign-in.
        Get<NavigationManager>().NavigateTo("/user/login?returnUrl=%2Fadmin%2Fcert%2Fcert-list");
        IRenderedComponent<IComponent> login = Render<Login>();
        Type(login, "input[placeholder=Username]", "admin");
        Type(login, "input[placeholder=Password]", "wrong");
        login.Find("form").Submit();
        // A wrong password must leave the API's own message in an alert, and the sign-in must not
        // navigate away.
        login.WaitForAssertion(() => Assert.Contains("Wrong user name or password.", login.Find(".ant-alert").TextContent));

        Type(login, "input[placeholder=Password]", "admin123");
        login.Find("form").Submit();
        login.WaitForAssertion(() => Assert.True(Storage.Items.ContainsKey("authToken")));
        // A signed token in header.payload.signature form splits into three parts, so this proves
        // a whole token was stored.
        Assert.Equal(3, Storage.Items["authToken"].Split('.').Length);
        // The right password also clears the alert left by the failed attempt.
        Assert.Empty(login.FindAll(".ant-alert"));
        login.WaitForAssertion(() => Assert.EndsWith("/admin/cert/cert-list", Uri));
    }

    [Fact]
    public void TheCaptchaIsShownAsAFourDigitCodeInASuccessMessage()
    {
        // The message container has to be rendered for message-service output to appear in any
        // markup.
        var messages = Render<AntContainer>();
        var login = Render<Login>();
        // The task is discarded rather than awaited; the wait below covers its completion. The
        // pattern accepts exactly four digits ending the trimmed text.
        _ = login.InvokeAsync(login.Instance.GetCaptcha);
        messages.WaitForAssertion(() => Assert.Matches(@"The verification code is: \d{4}$", messages.Find(".ant-message-success").TextContent.Trim()));
    }

    [Fact]
    public async Task TheFrameSendsAStrangerToSignInAndShowsMenuUserAndFooterUntilLogout()
    {
        // With nothing in storage, the frame alone must redirect to sign-in; WaitForState polls
        // until the address changes.
        RenderFrame().WaitForState(() => Uri.EndsWith("/user/login"));

        await SignIn();
        Get<NavigationManager>().NavigateTo("/admin/cert/cert-list");
        var frame = RenderFrame();
        // The menu is fetched from the app host, which AppHandler answers from wwwroot, so the
        // check waits for it to arrive.
        frame.WaitForAssertion(() => Assert.Contains(frame.FindAll(".ant-menu a"), a => a.GetAttribute("href") == "/admin/sysuser/user-list"));
        Assert.Contains("Administrator", frame.Find(".nickname").TextContent);
        Assert.Contains("2021 Certificate System", frame.Markup);
        Assert.EndsWith("/admin/cert/cert-list", Uri);

        frame.Find("a.logout").Click();
        frame.WaitForAssertion(() => Assert.EndsWith("/user/login", Uri));
        // Logout must clear all three keys. The intersection is empty only when none of them is
        // left.
        Assert.Empty(Storage.Items.Keys.Intersect(new[] { "authToken", "refreshToken", "loginUser" }));
    }

    [Fact]
    public async Task AnExpiredSessionIsRefreshedAndTheUserStaysSignedIn()
    {
        // The stored Expires lies a minute in the past, while the stored refresh token is still
        // the one the API issued.
        var user = await SignInWithExpiredSession();
        Get<NavigationManager>().NavigateTo("/admin/cert/cert-category");

        // Rendering the whole App runs routing and authorization. The page must load, the refresh
        // token must be replaced, and the user must stay at the same address.
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Contains("CertCategory list", app.Markup));
        app.WaitForState(() => Storage.Items.GetValueOrDefault("refreshToken") != user.RefreshToken);
        Assert.EndsWith("/admin/cert/cert-category", Uri);
        Assert.True(Storage.Items.ContainsKey("authToken"));
        // Reads loginUser through the storage service so its JSON is deserialized. A future
        // Expires shows the stored user was rewritten after the refresh.
        Assert.True(DateTime.Parse((await Get<ILocalStorageService>().GetItemAsync<LoginView>("loginUser")).Expires) > DateTime.Now);
    }

    [Fact]
    public async Task CertCategoriesAreListedAddedEditedAndDeleted()
    {
        await SignIn();
        IRenderedComponent<IComponent> page = Render<CertCategoryList>();
        foreach (var name in new[] { "Diploma", "Licence" })
        {
            // Each name goes through the Add modal. After OK the name must be listed, and the name
            // input, still in the markup, must hold no value, so the next add starts empty.
            OpenModal(page, "Add");
            Type(page, ".ant-modal input[placeholder=name]", name);
            Button(page, "OK", ".ant-modal").Click();
            page.WaitForAssertion(() =>
            {
                Assert.Contains(name, FirstCells(page));
                Assert.Null(page.Find(".ant-modal input[placeholder=name]").GetAttribute("value"));
            });
        }

        // Clicks the Edit button inside Licence's own row, not the first Edit on the page.
        page.FindAll("tbody tr").First(r => r.TextContent.Contains("Licence")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Edit").Click();
        // The modal must open filled with the row's current name before it is retyped.
        page.WaitForAssertion(() => Assert.Equal("Licence", page.Find(".ant-modal input[placeholder=name]").GetAttribute("value")));
        Type(page, ".ant-modal input[placeholder=name]", "Licence B");
        Button(page, "OK", ".ant-modal").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { "Diploma", "Licence B" }, FirstCells(page)));

        // Invokes the first Popconfirm's OnConfirm directly rather than opening the popup. The
        // first row is Diploma, so only Licence B remains.
        await page.InvokeAsync(() => page.FindComponents<Popconfirm>()[0].Instance.OnConfirm.InvokeAsync());
        page.WaitForAssertion(() => Assert.Equal(new[] { "Licence B" }, FirstCells(page)));

        // Someone else deletes it first, so this delete fails.
        var messages = Render<AntContainer>();
        // Removes the last category through the service while the page still lists it.
        await Get<ICategoryService>().DelCertCategory((await Get<ICategoryService>().GetCertCategorys()).data[0].Id);
        await page.InvokeAsync(() => page.FindComponents<Popconfirm>()[0].Instance.OnConfirm.InvokeAsync());
        // Deleting the row the page still shows must fail, and the failure must appear as a
        // message in the container.
        messages.WaitForAssertion(() => Assert.Contains("Delete category fail.", messages.Markup));
    }

    [Fact]
    public async Task CertificatesArePagedEditedDeletedAndAScanUploadShowsItsPreview()
    {
        var user = await SignIn();
        // The token kept in its serialized, quoted form, as the other readers of it allow.
        Storage.Items["authToken"] = "\"" + user.AccessToken + "\"";
        // Rendered before any category exists, the page must still open its Add modal and build
        // the category Select.
        IRenderedComponent<IComponent> empty = Render<CertList>();
        OpenModal(empty, "Add");
        empty.WaitForAssertion(() => Assert.NotEmpty(empty.FindComponents<Select<string, CertCategoryView>>()));

        var category = await AddCategory("Diploma");
        // C01 to C16 are scanned and C17 is not, making 17 rows. At 15 per page, page one holds 15
        // and page two holds C16 and C17.
        for (var i = 1; i <= 16; i++)
        {
            await AddCert($"C{i:00}", category, DateTime.Today);
        }
        await AddCert("C17", category, DateTime.Today, scanned: false);
        IRenderedComponent<IComponent> page = Render<CertList>();
        page.WaitForAssertion(() => Assert.Equal(15, FirstCells(page).Length));
        page.Find(".ant-pagination-item-2").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { "C16", "C17" }, FirstCells(page)));

        // The first Edit on page two belongs to C16.
        Button(page, "Edit").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/upload/default/C16.png", page.Find(".ant-modal img[alt=avatar]").GetAttribute("src")));
        // The third form item is taken to be the owner name; the edit must show in the first row.
        Type(page, ".ant-modal .ant-form-item:nth-child(3) input", "Renamed Owner");
        Button(page, "OK", ".ant-modal").Click();
        page.WaitForAssertion(() => Assert.Contains("Renamed Owner", page.Find("tbody tr").TextContent));

        await page.InvokeAsync(() => page.FindComponents<Popconfirm>()[0].Instance.OnConfirm.InvokeAsync());
        page.WaitForAssertion(() => Assert.DoesNotContain("C16", FirstCells(page)));
        // Deleting C16 leaves 16 certificates, and the search text "C07" matches exactly one of
        // them.
        Assert.Equal(16, (await Get<ICertService>().GetCertList(1, 100, "")).Count);
        Assert.Equal(1, (await Get<ICertService>().GetCertList(1, 100, "C07")).Count);
        Button(page, "Edit").Click();
        // C17 now heads the page. Its modal shows its number and, having no scan, no image.
        page.WaitForAssertion(() => Assert.Equal("C17", page.Find(".ant-modal input").GetAttribute("value")));
        Assert.Empty(page.FindAll(".ant-modal img"));

        OpenModal(page, "Add");
        var upload = page.FindComponent<Upload>().Instance;
        // A 1000-byte PNG must pass BeforeUpload. The header must carry the token without the
        // quotes stored above.
        Assert.True(upload.BeforeUpload(new UploadFileItem { Type = "image/png", Size = 1000 }));
        Assert.Equal("Bearer " + user.AccessToken, ((CertList)page.Instance).UploadHeader["Authorization"]);
        // Feeds an Uploading change, then a Success change whose response is the API's JSON
        // holding the new path.
        foreach (var state in new[] { UploadState.Uploading, UploadState.Success })
        {
            var file = new UploadFileItem { State = state, Response = state == UploadState.Success ? "{\"code\":200,\"data\":[\"/upload/default/new.png\"]}" : null };
            await page.InvokeAsync(() => upload.OnChange.InvokeAsync(new UploadInfo { File = file }));
        }
        // The Add modal's preview shows the uploaded path under the base URI.
        Assert.Equal("http://localhost/upload/default/new.png", page.Find(".ant-modal img[alt=avatar]").GetAttribute("src"));
    }

    [Fact]
    public async Task CertSearchShowsTheCertificatesOfThePickedCategoriesAndMonths()
    {
        await SignIn();
        var diploma = await AddCategory("Diploma");
        var licence = await AddCategory("Licence");
        // D-NOV is a Diploma issued in November, D-DEC a Diploma issued in December, and L-NOV a
        // Licence issued in November.
        await AddCert("D-NOV", diploma, new DateTime(2026, 11, 15, 12, 0, 0));
        await AddCert("D-DEC", diploma, new DateTime(2026, 12, 1));
        await AddCert("L-NOV", licence, new DateTime(2026, 11, 2));
        IRenderedComponent<IComponent> page = Render<CertSearch>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<Select<string, string>>()));

        await page.InvokeAsync(() => page.FindComponent<Select<string, string>>().Instance.ValuesChanged.InvokeAsync(new[] { diploma }));
        // The range is October 1 to November 1, yet D-NOV, issued November 15 at noon, must be
        // found. So the search has to reach to the end of the last picked month, while D-DEC stays
        // out.
        await page.InvokeAsync(() => page.FindComponent<RangePicker<DateTime[]>>().Instance.ValueChanged.InvokeAsync(
            new[] { new DateTime(2026, 10, 1), new DateTime(2026, 11, 1) }));
        Button(page, "Search").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { "D-NOV" }, FirstCells(page)));

        // The session's token is gone, so the API refuses the next search and sends no data.
        Get<HttpClient>().DefaultRequestHeaders.Authorization = null;
        Button(page, "Search").Click();
        // Only rows with the ant-table-row class count, so an empty-table placeholder row does
        // not.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr.ant-table-row")));
    }

    [Fact]
    public async Task ThePublicSearchFindsASearchableCertificateByTwoFieldsAndShowsItsScan()
    {
        await SignIn();
        var category = await AddCategory("Diploma");
        await AddCert("P-1", category, DateTime.Today);
        // P-2 is hidden from the public search and P-3 has no scan. Clearing Storage makes the
        // search anonymous.
        await AddCert("P-2", category, DateTime.Today, searchable: false);
        await AddCert("P-3", category, DateTime.Today, scanned: false);
        Storage.Items.Clear();

        IRenderedComponent<IComponent> page = Render<NET6.UI.Pages.HomePage.Index>();
        // The first and third fields take the owner name and the number, which is two filled
        // fields.
        Type(page, "form .ant-form-item:nth-child(1) input", "Owner P-1");
        Type(page, "form .ant-form-item:nth-child(3) input", "P-1");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("P-1", page.Find(".ant-collapse-header").TextContent));
        page.Find(".ant-collapse-header").Click();
        // Expanding the panel shows the scan under the base URI.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/upload/default/P-1.png", page.Find(".ant-collapse-content img").GetAttribute("src")));

        Type(page, "form .ant-form-item:nth-child(1) input", "Owner P-3");
        Type(page, "form .ant-form-item:nth-child(3) input", "P-3");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("P-3", page.Find(".ant-collapse-header").TextContent));
        // A second search replaces the earlier result rather than adding to it, and P-3 is found
        // even without a scan.
        Assert.DoesNotContain("P-1", page.Find(".ant-collapse").TextContent);
    }

    [Fact]
    public async Task UsersAreListedAddedWithADefaultPasswordDeletedAndCanSignIn()
    {
        await SignIn();
        IRenderedComponent<IComponent> page = Render<UserList>();
        // A fresh API holds only admin.
        page.WaitForAssertion(() => Assert.Equal(new[] { "admin" }, FirstCells(page)));
        // carol is added with the password left blank and dave with one.
        foreach (var (name, password) in new[] { ("carol", ""), ("dave", "davepw") })
        {
            OpenModal(page, "Add");
            Type(page, ".ant-modal input", name);
            if (password != "")
            {
                Type(page, ".ant-modal input[type=password]", password);
            }
            Button(page, "OK", ".ant-modal").Click();
            page.WaitForAssertion(() => Assert.Contains(name, FirstCells(page)));
        }

        // The third Popconfirm belongs to dave, who follows admin and carol.
        await page.InvokeAsync(() => page.FindComponents<Popconfirm>()[2].Instance.OnConfirm.InvokeAsync());
        page.WaitForAssertion(() => Assert.Equal(new[] { "admin", "carol" }, FirstCells(page)));
        // carol signs in with 123456, so a blank password was stored as that default.
        Assert.Equal(200, (await Get<NET6.UI.Services.Auth.IAuthService>().Login(new LoginDto { LoginName = "carol", Password = "123456" })).code);
        Assert.Equal(1, (await Get<NET6.UI.Services.SystemUser.ISystemUserService>().GetUserList(1, 15, "carol")).Count);
    }

    [Fact]
    public async Task AccountSettingsShowTheUserAndChangeThePassword()
    {
        // With no loginUser stored, BaseView falls back to the default avatar.
        var noStoredUser = Render<BaseView>();
        noStoredUser.WaitForAssertion(() => Assert.Equal("/Images/avatar.png", noStoredUser.Find(".avatar img").GetAttribute("src")));

        await SignIn();
        IRenderedComponent<IComponent> page = Render<AccountSettings>();
        page.WaitForAssertion(() => Assert.Equal("Administrator", page.Find(".baseView input").GetAttribute("value")));
        Assert.Equal("/Images/avatar.png", page.Find(".avatar img").GetAttribute("src"));

        page.FindAll(".ant-tabs-tab-btn").First(t => t.TextContent.Contains("Security")).Click();
        var security = page.FindComponent<SecurityView>();
        // Form items one to three take the current password, the new one and its confirmation.
        foreach (var (item, text) in new[] { (1, "admin123"), (2, "newpw"), (3, "newpw") })
        {
            Type(security, $".ant-form-item:nth-child({item}) input", text);
        }
        security.Find("form").Submit();
        // A successful change empties the form, so the first input has no value.
        security.WaitForAssertion(() => Assert.Null(security.FindAll("input")[0].GetAttribute("value")));
        Assert.Equal(200, (await Get<NET6.UI.Services.Auth.IAuthService>().Login(new LoginDto { LoginName = "admin", Password = "newpw" })).code);
    }

    [Fact]
    public async Task ErrorPagesShowTheirResultsAndAnUnknownAddressShowsNotFoundInTheFrame()
    {
        Assert.Contains("404", Render<NotFoundPage>().Find(".ant-result-title").TextContent);
        Assert.Contains("500", Render<ServerErrorPage>().Find(".ant-result-title").TextContent);

        await SignIn();
        Get<NavigationManager>().NavigateTo("/no/such/page");
        var app = Render<App>();
        // An unknown route renders inside the frame: the not-found text is in the layout content
        // and the menu is still present.
        app.WaitForAssertion(() => Assert.Contains("Sorry, there's nothing at this address.", app.Find(".ant-layout-content").TextContent));
        Assert.NotEmpty(app.FindAll(".ant-menu"));
    }
}
