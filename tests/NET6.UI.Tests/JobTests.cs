/*
 * One short test a job, through the app's own pages and services against the hosted API.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using NET6.UI.Pages.User;
using Xunit;

namespace NET6.UI.Tests;

public class JobTests : AppContext
{
    private static void Type(IRenderedComponent<IComponent> cut, string placeholder, string text)
    {
        cut.Find($"input[placeholder={placeholder}]").Input(text);
        cut.Find($"input[placeholder={placeholder}]").Blur();
    }

    [Fact]
    public void SignInShowsTheApiMessageOnAWrongPasswordAndStoresTheTokenOnTheRightOne()
    {
        IRenderedComponent<IComponent> login = Render<Login>();
        Type(login, "Username", "admin");
        Type(login, "Password", "wrong");
        login.Find("form").Submit();
        login.WaitForAssertion(() => Assert.Contains("Wrong user name or password.", login.Find(".ant-alert").TextContent));

        Type(login, "Password", "admin123");
        login.Find("form").Submit();
        login.WaitForAssertion(() => Assert.True(Storage.Items.ContainsKey("authToken")));
        Assert.Equal(3, Storage.Items["authToken"].Split('.').Length);
        Assert.Empty(login.FindAll(".ant-alert"));
    }
}
