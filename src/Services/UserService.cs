/*
 * Loads the current user's profile by reading a JSON file through the HttpClient, relative to its
 * base address, and deserializing it into CurrentUser.
 */
using System.Net.Http.Json;

using NET6.UI.Models;

namespace NET6.UI.Services
{
    public class UserService : IUserService
    {
        private readonly HttpClient _httpClient;
        public UserService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<CurrentUser> GetCurrentUserAsync()
        {
            return await _httpClient.GetFromJsonAsync<CurrentUser>("data/current_user.json");
        }
    }
}
