/*
 * Builds the user's authentication state from the token kept in browser storage under "authToken".
 * The token's middle segment is base64url-decoded and each top-level JSON property becomes one
 * claim. If that works, the token is also set as the bearer header on the shared HttpClient. If it
 * fails, the stored token is deleted and an anonymous identity is returned. Every call raises the
 * state-changed notification with the result it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

using Blazored.LocalStorage;

using Microsoft.AspNetCore.Components.Authorization;

namespace NET6.UI.Services
{
    public class CustomAuthStateProvider : AuthenticationStateProvider
    {
        private readonly ILocalStorageService _localStorageService;
        private readonly HttpClient _http;

        public CustomAuthStateProvider(ILocalStorageService localStorageService, HttpClient http)
        {
            _localStorageService = localStorageService;
            _http = http;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var authToken = await _localStorageService.GetItemAsStringAsync("authToken");

            var claimsIdentity = new ClaimsIdentity();
            // The header is cleared first so that a missing or unreadable token never leaves an
            // earlier bearer header on the shared client.
            _http.DefaultRequestHeaders.Authorization = null;

            if (!string.IsNullOrEmpty(authToken))
            {
                try
                {
                    claimsIdentity = new ClaimsIdentity(ParseClaimsFromJwt(authToken), "jwt");
                    // Quotes are stripped only for the header; the claims parse needs no stripping
                    // because any surrounding quotes sit in the first and last segments, not the
                    // payload.
                    _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
                }
                catch
                {
                    await _localStorageService.RemoveItemAsync("authToken");
                    claimsIdentity = new ClaimsIdentity();
                }
            }

            var authState = new AuthenticationState(new ClaimsPrincipal(claimsIdentity));

            NotifyAuthenticationStateChanged(Task.FromResult(authState));

            return authState;
        }

        private IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            var payload = jwt.Split('.')[1];
            var jsonBytes = ParseBase64WithoutPadding(payload);
            var keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes);
            // Each value is a JsonElement, so ToString gives the plain text for strings and the
            // raw JSON text for numbers, arrays and objects.
            return keyValuePairs.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString()));
        }

        private byte[] ParseBase64WithoutPadding(string base64)
        {
            // Restores the padding the decoder needs: a length of 10 gives 10 % 4 = 2, so "==" is
            // added to make 12, and a remainder of 0 needs nothing.
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/'));
        }
    }
}
