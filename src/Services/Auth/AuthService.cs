/*
 * Talks to the API's login and refresh endpoints and keeps their results in browser local storage
 * under authToken, refreshToken and loginUser. Login stores only the returned refresh token.
 * IsUserAuthenticated uses the stored loginUser Expires value to decide whether to refresh, then
 * answers from the authentication state provider. All refreshes go through one shared task.
 */
using Microsoft.AspNetCore.Components.Authorization;
using System.Net.Http;
using System.Net.Http.Json;
using Blazored.LocalStorage;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using Microsoft.Extensions.Configuration;

namespace NET6.UI.Services.Auth
{
    public class AuthService : IAuthService
    {
        private readonly HttpClient _http;
        private readonly AuthenticationStateProvider _authStateProvider;
        private readonly IConfiguration _config;
        private readonly ILocalStorageService _localStorage;
        private Uri _apiAuthUri = new("/");
        string _authUri = "/api/auth/login";
        public AuthService(HttpClient httpClient,
            AuthenticationStateProvider authenticationStateProvider, IConfiguration configuration, ILocalStorageService localStorage)
        {
            _http = httpClient;
            _authStateProvider = authenticationStateProvider;
            _config = configuration;
            _apiAuthUri = new Uri(_config.GetSection("ApiSettings:BaseUri").Value + _authUri);
            _localStorage = localStorage;
        }

        public async Task<ResponseView<LoginView>> Login(LoginDto request)
        {
            var result = await _http.PostAsJsonAsync(_apiAuthUri, request);
            var resultData = await result.Content.ReadFromJsonAsync<ResponseView<LoginView>>();

            // A response without data stores an empty string, overwriting any earlier refresh
            // token.
            await _localStorage.SetItemAsStringAsync("refreshToken", resultData.data?.RefreshToken ?? string.Empty);
            return resultData;
        }

        public async Task<bool> IsUserAuthenticated()
        {
            // State is read before any refresh, so the final answer reflects the provider at this
            // moment.
            var authState = await _authStateProvider.GetAuthenticationStateAsync();
            var loginData = await _localStorage.GetItemAsync<LoginView>("loginUser");
            if (loginData is null)
            {
                return false;
            }
            // Parsed with the current culture and compared to local time; an Expires equal to now
            // counts as expired.
            var tokenExpireTime = DateTime.Parse(loginData.Expires);
            if (tokenExpireTime <= DateTime.Now)
            {
                var isRefreshSuccess = await RefreshToken();
                if (!isRefreshSuccess)
                {
                    return false;
                }
            }


            return authState.User.Identity != null && authState.User.Identity.IsAuthenticated;
        }

        /// <summary>
        /// Starts completed so the first RefreshToken call launches a real request.
        /// </summary>
        private Task<bool> _refreshing = Task.FromResult(false);

        /// <summary>
        /// A finished task is replaced by a new request; a running one is handed back to the
        /// caller.
        /// </summary>
        public Task<bool> RefreshToken()
        {
            // Checks that run at the same time (BasicLayout's and a page's UseAuth) share one
            // refresh: the API takes each refresh token only once.
            return _refreshing.IsCompleted ? _refreshing = SendRefreshToken() : _refreshing;
        }

        private async Task<bool> SendRefreshToken()
        {
            var apiUri = new Uri(_config.GetSection("ApiSettings:BaseUri").Value + "/api/auth/refresh");
            // Missing stored tokens are sent as empty strings.
            var accessToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            var refreshToken = await _localStorage.GetItemAsStringAsync("refreshToken") ?? "";
            var refreshTokenDto = new RefreshTokenDto { AccessToken = accessToken, RefreshToken = refreshToken };
            var result = await _http.PostAsJsonAsync(apiUri, refreshTokenDto);
            if (result.IsSuccessStatusCode)
            {
                var resultData = await result.Content.ReadFromJsonAsync<ResponseView<LoginView>>();
                // A success status alone is not enough; the body code must also be 200.
                if (resultData.code == 200)
                {
                    await _localStorage.SetItemAsStringAsync("authToken", resultData?.data?.AccessToken);
                    await _localStorage.SetItemAsStringAsync("refreshToken", resultData?.data?.RefreshToken);
                    // Updates the Expires value that IsUserAuthenticated checks next.
                    await _localStorage.SetItemAsync("loginUser", resultData.data);
                    return true;
                }
            }

            // Any failure clears both tokens but keeps loginUser, so later checks still see it
            // expired and try refreshing again.
            await _localStorage.RemoveItemAsync("authToken");
            await _localStorage.RemoveItemAsync("refreshToken");

            return false;
        }
    }
}
