/*
 * The rules the jobs rest on: reading the signed-in user from the token, deciding whether the
 * session still holds, a call made with no token, a list the API still refuses after a refresh,
 * the public search's two-field rule, the API's date text and month bounds, and a list of more
 * than 50 rows showing its first page.
 */
using System.Text.Json;
using AntDesign;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.Infrastructure.Tools;
using NET6.UI.Pages.Cert;
using NET6.UI.Services.Auth;
using NET6.UI.Services.CertService;
using NET6.UI.Services.SystemUser;
using Xunit;

namespace NET6.UI.Tests;

/// <summary>
/// Checks, mostly straight against the registered services, the single rules the jobs rely on. The
/// auth state provider reads claims from the stored token and sets the Bearer header, and drops an
/// unreadable token. IsUserAuthenticated refuses a missing stored user, refreshes an expired one
/// once for concurrent checks, and ends the session when the refresh is refused. Two tests exercise
/// pure helpers without the API: the JSON date converter and CommonFun's month bounds. The last two
/// render a page to see how it reacts to refusals and to long lists.
/// </summary>
public class RuleTests : AppTestContext
{
    [Fact]
    public async Task TheAuthStateHoldsTheTokensClaimsAndSendsItAsBearer()
    {
        var user = await SignIn();
        var state = await Get<AuthenticationStateProvider>().GetAuthenticationStateAsync();

        Assert.True(state.User.Identity.IsAuthenticated);
        Assert.Equal(user.Id, state.User.FindFirst("id").Value);
        Assert.Equal("admin", state.User.FindFirst("name").Value);
        // The token the claims were read from is also set on the shared HttpClient, so later
        // service calls are authorised.
        Assert.Equal(user.AccessToken, Get<HttpClient>().DefaultRequestHeaders.Authorization.Parameter);

        // This name puts a URL-safe character ('-') into the token's base64url payload.
        await Get<ISystemUserService>().AddUser(new UserDto { UserName = "bob~~", Password = "bobpw" });
        // Signing in as bob replaces the stored token, and the name claim must survive base64url
        // decoding intact.
        await SignIn("bob~~", "bobpw");
        state = await Get<AuthenticationStateProvider>().GetAuthenticationStateAsync();
        Assert.Equal("bob~~", state.User.FindFirst("name").Value);
    }

    [Fact]
    public async Task AnUnreadableTokenIsRemovedAndTheUserIsAnonymous()
    {
        Storage.Items["authToken"] = "not-a-token";
        // An unreadable token plus a Bearer header left from earlier: reading the state must clear
        // both.
        Get<HttpClient>().DefaultRequestHeaders.Authorization = new("Bearer", "earlier");

        var state = await Get<AuthenticationStateProvider>().GetAuthenticationStateAsync();

        Assert.False(state.User.Identity.IsAuthenticated);
        Assert.False(Storage.Items.ContainsKey("authToken"));
        Assert.Null(Get<HttpClient>().DefaultRequestHeaders.Authorization);
    }

    [Fact]
    public async Task ACallMadeWithNoStoredTokenGetsTheApisRefusal()
    {
        // With no token stored, both list calls must come back with the API's 401 code.
        Assert.Equal(401, (await Get<ICertService>().GetCertList(1, 15, "")).Code);
        Assert.Equal(401, (await Get<ISystemUserService>().GetUserList(1, 15, "")).Code);
    }

    [Fact]
    public async Task WithoutAStoredUserTheSessionDoesNotHold()
    {
        await SignIn();
        // The token stays, but without loginUser the check must report false.
        Storage.Items.Remove("loginUser");

        Assert.False(await Get<IAuthService>().IsUserAuthenticated());
    }

    [Fact]
    public async Task ChecksAtTheSameTimeShareOneRefreshOfAnExpiredSession()
    {
        var user = await SignInWithExpiredSession();

        // The two checks run concurrently; both must succeed, and the stored refresh token must
        // have been replaced.
        var checks = await Task.WhenAll(Get<IAuthService>().IsUserAuthenticated(), Get<IAuthService>().IsUserAuthenticated());

        Assert.Equal(new[] { true, true }, checks);
        Assert.NotEqual(user.RefreshToken, Storage.Items["refreshToken"]);
    }

    [Fact]
    public async Task ARefusedRefreshEndsTheSessionAndRemovesTheTokens()
    {
        var user = await SignInWithExpiredSession();
        // A refresh token the API does not know makes the refresh fail, so the check is false and
        // both tokens are removed.
        Storage.Items["refreshToken"] = "used-up";

        Assert.False(await Get<IAuthService>().IsUserAuthenticated());
        Assert.False(Storage.Items.ContainsKey("authToken"));
        Assert.False(Storage.Items.ContainsKey("refreshToken"));
    }

    [Fact]
    public void ThePublicSearchNeedsTwoFilledFieldsAndBlankTextDoesNotCount()
    {
        var messages = Render<AntContainer>();
        IRenderedComponent<IComponent> page = Render<NET6.UI.Pages.HomePage.Index>();
        var inputs = page.FindAll("form input");
        inputs[0].Input("Owner");
        inputs[0].Blur();
        // The second field holds only spaces, which must not count as filled. The form is rejected
        // before any search, so no no-records message appears.
        page.FindAll("form input")[1].Input("   ");
        page.FindAll("form input")[1].Blur();
        page.Find("form").Submit();

        messages.WaitForAssertion(() => Assert.Contains("At least two items need to be filled in", messages.Markup));
        Assert.DoesNotContain("No relevant records", messages.Markup);
    }

    [Fact]
    public void DatesTravelAsLocalDateTimeTextBothWays()
    {
        var options = new JsonSerializerOptions { Converters = { new DatetimeJsonConverter() } };
        var date = new DateTime(2026, 3, 7, 14, 5, 9);

        // Writes local time as yyyy-MM-dd HH:mm:ss, and reads back both that form and the ISO form
        // with a T.
        Assert.Equal("\"2026-03-07 14:05:09\"", JsonSerializer.Serialize(date, options));
        Assert.Equal(date, JsonSerializer.Deserialize<DateTime>("\"2026-03-07 14:05:09\"", options));
        Assert.Equal(date, JsonSerializer.Deserialize<DateTime>("\"2026-03-07T14:05:09\"", options));
    }

    [Fact]
    public void AMonthRunsFromItsFirstMomentToItsLast()
    {
        // February 17 gives February 1 at midnight through one tick before March 1. December 31
        // shows the end rolling into the next year.
        Assert.Equal(new DateTime(2024, 2, 1), CommonFun.MonthStart(new DateTime(2024, 2, 17, 10, 30, 0)));
        Assert.Equal(new DateTime(2024, 3, 1).AddTicks(-1), CommonFun.MonthEnd(new DateTime(2024, 2, 17, 10, 30, 0)));
        Assert.Equal(new DateTime(2027, 1, 1).AddTicks(-1), CommonFun.MonthEnd(new DateTime(2026, 12, 31, 23, 59, 59)));
    }

    [Fact]
    public async Task ACategoryListStillRefusedAfterARefreshSendsTheUserToSignIn()
    {
        // Every token this API issues has already run out: each refresh succeeds, each list request is refused.
        var api = Api.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { ["Auth:TokenMinutes"] = "0" })));
        // The later HttpClient registration wins, so services resolved from now on talk to the API
        // whose tokens last zero minutes.
        Services.AddScoped(sp => new HttpClient(new AppHandler(api.Server.CreateHandler())) { BaseAddress = new Uri("http://app/") });
        await SignIn();

        // The page cannot get the list even after refreshing, so it must end up at sign-in.
        Render<CertCategoryList>().WaitForState(() => Uri.EndsWith("/user/login"));
    }

    [Fact]
    public async Task AListOfMoreThanFiftyRowsShowsItsFirstPage()
    {
        await SignIn();
        // 51 categories, one more than fifty.
        for (var i = 1; i <= 51; i++)
            await AddCategory("Category " + i);

        IRenderedComponent<IComponent> page = Render<CertCategoryList>();
        // The table must still show its first page of 10 rows, with page 1 active.
        page.WaitForAssertion(() => Assert.Equal(10, page.FindAll("tbody tr.ant-table-row").Count));
        Assert.Equal("1", page.Find(".ant-pagination-item-active").TextContent.Trim());
    }
}
