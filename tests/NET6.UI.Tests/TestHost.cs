/*
 * What the tests share: the API replacement hosted in the test process, a browser localStorage
 * kept in memory behind IJSRuntime, and a bUnit context whose services are registered as
 * Program registers them, with an HttpClient that sends every request to the hosted API.
 */
extern alias api;
using AntDesign.ProLayout;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Services;
using NET6.UI.Services.Auth;
using NET6.UI.Services.CategoryService;
using NET6.UI.Services.CertService;
using NET6.UI.Services.SystemUser;

namespace NET6.UI.Tests;

public class BrowserStorage : IJSRuntime
{
    public Dictionary<string, string> Items { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args)
    {
        object result = identifier switch
        {
            "localStorage.getItem" => Items.GetValueOrDefault((string)args[0]),
            "localStorage.setItem" => Items[(string)args[0]] = (string)args[1],
            "localStorage.removeItem" => Items.Remove((string)args[0]),
            _ => null
        };
        // Ant Design's own calls get an empty object where they read one back, as a page would.
        return new ValueTask<TValue>(result is TValue value ? value
            : typeof(TValue).IsClass && typeof(TValue).GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance<TValue>() : default);
    }
}

/// <summary>
/// Serves the app's own files (the side menu) for requests to the app's host, and sends every
/// other request to the hosted API.
/// </summary>
public class AppHandler : DelegatingHandler
{
    public AppHandler(HttpMessageHandler api) : base(api)
    {
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.RequestUri.Host != "app")
        {
            return base.SendAsync(request, cancellationToken);
        }
        var file = Path.Combine(System.AppContext.BaseDirectory, "wwwroot", request.RequestUri.AbsolutePath.TrimStart('/'));
        return Task.FromResult(new HttpResponseMessage { Content = new StringContent(File.ReadAllText(file)) });
    }
}

public class AppTestContext : BunitContext
{
    /// <summary>
    /// A fresh API replacement for each test, so that no test sees another's data.
    /// </summary>
    public WebApplicationFactory<api::NET6.Api.TokenService> Api { get; } = new();

    public BrowserStorage Storage { get; } = new();

    public AppTestContext()
    {
        // A loaded two-core CI machine renders and answers more slowly than bUnit's default allows.
        DefaultWaitTimeout = TimeSpan.FromSeconds(15);
        JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ApiSettings:BaseUri"] = "http://localhost"
        }).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddSingleton<IJSRuntime>(Storage);
        Services.AddScoped(sp => new HttpClient(new AppHandler(Api.Server.CreateHandler())) { BaseAddress = new Uri("http://app/") });
        Services.AddAntDesign();
        Services.Configure<ProSettings>(configuration.GetSection("ProSettings"));
        Services.AddScoped<IUserService, UserService>();
        Services.AddScoped<IAccountService, AccountService>();
        Services.AddScoped<AuthenticationStateProvider, CustomAuthStateProvider>();
        Services.AddBlazoredLocalStorage();
        Services.AddScoped<IAuthService, AuthService>();
        Services.AddScoped<ICategoryService, CategoryService>();
        Services.AddScoped<ICertService, CertService>();
        Services.AddScoped<ISystemUserService, SystemUserService>();
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public string Uri => Get<NavigationManager>().Uri;

    protected override void Dispose(bool disposing)
    {
        // On the renderer's dispatcher the components are disposed before the services are, as in
        // the browser; from the test's thread they would still be unsubscribing from Ant Design's
        // DOM event store while its listener service walks that store.
        Renderer.Dispatcher.InvokeAsync(() => base.Dispose(disposing)).GetAwaiter().GetResult();
        Api.Dispose();
    }

    /// <summary>
    /// Signs in through AuthService and keeps what the login page keeps.
    /// </summary>
    public async Task<LoginView> SignIn(string userName = "admin", string password = "admin123")
    {
        var result = await Get<IAuthService>().Login(new LoginDto { LoginName = userName, Password = password });
        await Get<ILocalStorageService>().SetItemAsync("loginUser", result.data);
        Storage.Items["authToken"] = result.data.AccessToken;
        return result.data;
    }

    /// <summary>
    /// Adds a category through CategoryService and gives back its id.
    /// </summary>
    public async Task<string> AddCategory(string name) =>
        System.Text.Json.JsonDocument.Parse((await Get<ICategoryService>().AddCertCategory(new CertCategoryDto { CategoryName = name })).Data.ToString())
            .RootElement.GetProperty("id").GetString();

    /// <summary>
    /// Signs in, then marks the stored session as run out, as it stands once its time has passed.
    /// </summary>
    public async Task<LoginView> SignInWithExpiredSession()
    {
        var user = await SignIn();
        user.Expires = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
        await Get<ILocalStorageService>().SetItemAsync("loginUser", user);
        return user;
    }
}
