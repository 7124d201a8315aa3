/*
 * Provides the /user/login page inside UserLayout, where a name and password are typed into an Ant
 * Design form bound to _model. Submitting the form runs HandleSubmit, which sends the credentials
 * to AuthService. On code 200 it stores the returned user data and access token in browser local
 * storage, asks the authentication state provider for the state and moves to the home page. On any
 * other code it sets _hasError and errMsg, and the next render shows an error Alert under the
 * inputs. GetCaptcha fetches a code for _model.Mobile and displays it.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Helpers;
using NET6.UI.Models;
using NET6.UI.Services;
using NET6.UI.Services.Auth;
using System.Text.Json;
using Blazored.LocalStorage;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace NET6.UI.Pages.User
{
    [Layout(typeof(UserLayout))]
    [Route("/user/login")]
    public class Login : ComponentBase
    {

        /// <summary>
        /// Single model instance shared by the form, the input bindings and HandleSubmit; it is
        /// never replaced, so what the user types is exactly what gets sent.
        /// </summary>
        private readonly LoginParamsType _model = new();
        [Inject]
        public NavigationManager NavigationManager { get; set; }
        [Inject]
        public IAccountService AccountService { get; set; }
        [Inject]
        public MessageService Message { get; set; }
        [Inject]
        public HttpClient HttpClient { get; set; }
        [Inject]
        public AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        public IAuthService AuthService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        public ILocalStorageService LocalStorageService { get; set; }

        /// <summary>
        /// Set only by HandleSubmit; while true, BuildAccountLogin adds an Alert holding errMsg
        /// after the password field.
        /// </summary>
        private bool _hasError = false;
        public string msg { get; set; } = "msgInit";
        private string returnUrl = string.Empty;
        public string errMsg { get; set; } = string.Empty;
        protected override void OnInitialized() //Gets the redirect address when entering or redirecting to this page
        {

            // ToAbsoluteUri yields a Uri so that only its query part is parsed; for
            // "/user/login?returnUrl=%2Fusers" ParseQuery finds the decoded value "/users".
            if (QueryHelpers.ParseQuery(NavigationManager.ToAbsoluteUri(NavigationManager.Uri).Query).TryGetValue("returnUrl", out var url))
            {
                // The matched value converts implicitly to a string; a parameter given twice
                // yields both values joined by a comma.
                returnUrl = url;
            }

        }

        public async Task HandleSubmit() //Method for submitting the login form
        {
            // Clearing the error state first means a later success leaves no stale Alert and a
            // repeated failure shows only the newest message.
            errMsg = string.Empty;
            _hasError = false;
            LoginDto dto = new()
            {
                LoginName = _model.UserName,
                Password = _model.Password
            };
            var result = await AuthService.Login(dto);

            var storageHelper = new LocalStorageHelper(JSRuntime);
            // Only code 200 counts as success; every other code goes to the failure branch.
            if (result.code == 200) //Login successful, store the authentication token in localstorage
            {
                await LocalStorageService.SetItemAsync("loginUser", result.data);

                // The null-conditional operator means a success result without data passes null as
                // the token instead of throwing.
                await storageHelper.SetLocalStorage("authToken", result.data?.AccessToken);

                #region Notify Authentication Status Changes

                await AuthenticationStateProvider.GetAuthenticationStateAsync(); //Query the AuthenticationStateProvider for the authentication state after the login

                #endregion
                //Redirect to the page asked for by returnUrl, kept on this site, or else to the home page
                NavigationManager.NavigateTo(NavigationManager.ToAbsoluteUri(returnUrl).PathAndQuery, forceLoad: false);
            }
            else //Login failed
            {
                // HandleSubmit runs through an EventCallback bound to this page, so Blazor
                // re-renders after it finishes and the Alert appears without an explicit
                // StateHasChanged.
                _hasError = true;
                // result.msg is shown when present; a null message falls back to "Login Fail.".
                errMsg = result.msg??"Login Fail.";
            }

        }
        public async Task GetCaptcha() //Method to get captcha
        {
            // Mobile is passed on as it stands, even when empty or null.
            var code = await AccountService.GetCaptchaAsync(_model.Mobile);

            // The returned code is placed straight into the success message, so the user reads it
            // on screen.
            await Message.Success($"Verification code validated successfully! The verification code is: {code}"); //Display the captcha
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "main");
            builder.AddAttribute(2, "b-bi6sau25u1", true);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "login");
            builder.AddAttribute(6, "b-bi6sau25u1", true);
            builder.OpenComponent<Form<LoginParamsType>>(8);
            builder.AddAttribute(9, "Model", _model);
            // OnFinish supplies an EditContext, but this overload drops it and just calls
            // HandleSubmit.
            builder.AddAttribute(10, "OnFinish", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleSubmit)));
            // The form passes its model to ChildContent as context; since that model is _model,
            // the inputs below edit the same object HandleSubmit reads.
            builder.AddAttribute(11, "ChildContent", (RenderFragment<LoginParamsType>)(context => formBuilder => BuildFormContent(formBuilder, context)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormContent(RenderTreeBuilder builder, LoginParamsType context)
        {
            builder.OpenComponent<Tabs>(13);
            // ActiveKey comes from the model's LoginType; the only pane has key "1", so that is
            // the value under which the account tab is active.
            builder.AddAttribute(14, "ActiveKey", context.LoginType);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                tabsBuilder.OpenComponent<TabPane>(17);
                tabsBuilder.AddAttribute(18, "Key", "1");
                tabsBuilder.AddAttribute(19, "Tab", "Account Login");
                tabsBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(paneBuilder => BuildAccountLogin(paneBuilder, context)));
                tabsBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // HtmlType submit makes clicking this button submit the form, which raises OnFinish
            // and so HandleSubmit.
            builder.OpenComponent<Button>(59);
            builder.AddAttribute(60, "Type", "primary");
            builder.AddAttribute(61, "HtmlType", "submit");
            builder.AddAttribute(62, "Class", "submit");
            builder.AddAttribute(63, "Size", "large");
            builder.AddAttribute(64, "Block", true);
            builder.AddAttribute(65, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(66, "Log in\u00A0")));
            builder.CloseComponent();
        }

        private void BuildAccountLogin(RenderTreeBuilder builder, LoginParamsType context)
        {
            // Each input binds both ways: Value shows the model property, ValueChanged writes
            // edits back to it, and ValueExpression names the property so the form can tie
            // validation to the field.
            builder.OpenComponent<FormItem>(22);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<Input<string>>(25);
                itemBuilder.AddAttribute(26, "Placeholder", "Username");
                itemBuilder.AddAttribute(27, "Size", "large");
                itemBuilder.AddAttribute(28, "Value", context.UserName);
                itemBuilder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.UserName = value)));
                itemBuilder.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => context.UserName));
                itemBuilder.AddAttribute(31, "Prefix", (RenderFragment)(prefixBuilder =>
                {
                    prefixBuilder.OpenComponent<Icon>(32);
                    prefixBuilder.AddAttribute(33, "Type", "user");
                    prefixBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FormItem>(36);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<Input<string>>(39);
                itemBuilder.AddAttribute(40, "Placeholder", "Password");
                itemBuilder.AddAttribute(41, "Size", "large");
                itemBuilder.AddAttribute(42, "Type", "password");
                itemBuilder.AddAttribute(43, "Value", context.Password);
                itemBuilder.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.Password = value)));
                itemBuilder.AddAttribute(45, "ValueExpression", (Expression<Func<string>>)(() => context.Password));
                itemBuilder.AddAttribute(46, "Prefix", (RenderFragment)(prefixBuilder =>
                {
                    prefixBuilder.OpenComponent<Icon>(47);
                    prefixBuilder.AddAttribute(48, "Type", "lock");
                    prefixBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The Alert is present only while _hasError is true, so it disappears once
            // HandleSubmit clears the flag and the page renders again.
            if (_hasError)
            {
                builder.OpenComponent<Alert>(52);
                builder.AddAttribute(53, "Message", errMsg);
                builder.AddAttribute(54, "Type", "error");
                builder.CloseComponent();
            }
        }
    }
}
