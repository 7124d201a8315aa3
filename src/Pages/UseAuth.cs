/*
 * Base component whose initialization checks sign-in through the auth service and sends the
 * browser to the login route otherwise.
 */
using Microsoft.AspNetCore.Components;
using NET6.UI.Services.Auth;

namespace NET6.UI.Pages
{
    public class UseAuth:ComponentBase
    {
        [Inject]
        public IAuthService AuthService { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // This check can trigger a token refresh request before the redirect decision.
            if (!await AuthService.IsUserAuthenticated())
            {
                NavigationManager.NavigateTo("login");
            }
        }
    }
}
