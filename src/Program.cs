/*
 * This is the entry point. It creates the WebAssembly host, mounts App on the element with id app,
 * and registers services before running. Every service is scoped, which in Blazor WebAssembly
 * means one instance for the life of the app in the browser tab. The HttpClient's base address is
 * the host's base address, so relative requests such as the menu JSON go to the same origin.
 * Layout settings bind from the ProSettings configuration section.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components.Authorization;
using Blazored.LocalStorage;
using NET6.UI.Services;
using System.Net.Http;
using NET6.UI.Services.Auth;
using NET6.UI.Services.CategoryService;
using NET6.UI.Services.CertService;
using NET6.UI.Services.SystemUser;

namespace NET6.UI;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");

        builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });

        builder.Services.AddAntDesign();
        builder.Services.Configure<ProSettings>(builder.Configuration.GetSection("ProSettings"));

        builder.Services.AddScoped<IChartService, ChartService>();
        builder.Services.AddScoped<IProjectService, ProjectService>();
        builder.Services.AddScoped<IUserService, UserService>();
        builder.Services.AddScoped<IAccountService, AccountService>();
        builder.Services.AddScoped<IProfileService, ProfileService>();

        //登录相关
        builder.Services.AddScoped<AuthenticationStateProvider, CustomAuthStateProvider>();
        // Registers Blazored local storage, where the login token is kept, next to the custom
        // authentication state provider registered just above.
        builder.Services.AddBlazoredLocalStorage();

        builder.Services.AddScoped<IAuthService, AuthService>();
        builder.Services.AddScoped<ICategoryService, CategoryService>();
        builder.Services.AddScoped<ICertService, CertService>();
        builder.Services.AddScoped<ISystemUserService, SystemUserService>();

        await builder.Build().RunAsync();
    }
}
