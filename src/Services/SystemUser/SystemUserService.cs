/*
 * Calls the user endpoints of the web API: add, list, delete and password change. Every method
 * first reads the stored token and sets it as the bearer header on the injected HttpClient's
 * default headers. It then sends the request and deserializes the response body into a JsonView,
 * whatever the status code. Because the header lives on the shared client, it also applies to
 * later requests made by anything else that uses that client.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Blazored.LocalStorage;

using Microsoft.Extensions.Configuration;

using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Services.Auth;

namespace NET6.UI.Services.SystemUser
{
    public class SystemUserService : ISystemUserService
    {
        private readonly ILocalStorageService _localStorage;
        private readonly HttpClient _http;
        private readonly IAuthService _authService;
        private readonly IConfiguration _configuration;

        public string apiUri { get; set; } = string.Empty;

        /// <summary>
        /// 依赖注入构造
        /// </summary>
        /// <param name="localStorage"></param>
        /// <param name="http"></param>
        /// <param name="authService"></param>
        /// <param name="configuration"></param>
        public SystemUserService(ILocalStorageService localStorage, HttpClient http, IAuthService authService, IConfiguration configuration)
        {
            _localStorage = localStorage;
            _http = http;
            _authService = authService;
            _configuration = configuration;
            // "/api/user" is appended directly to the configured BaseUri; if the key is missing,
            // Value is null and concatenation leaves just "/api/user".
            apiUri = _configuration.GetSection("ApiSettings:BaseUri").Value + "/api/user";
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<JsonView> AddUser(UserDto input)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            // If no token is stored, the ?? "" sends the request with an empty bearer token, which
            // the API refuses; Replace drops any double quotes around the stored string.
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            return await (await _http.PostAsJsonAsync(apiUri, input)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 获取用户列表
        /// </summary>
        /// <returns></returns>
        public async Task<JsonView> GetUserList(int page, int size, string keyword)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));

            // Only the keyword is sent: the user list pages its rows itself, so it asks for them all.
            return await (await _http.GetAsync(apiUri + "?keyword=" + Uri.EscapeDataString(keyword))).Content.ReadFromJsonAsync<JsonView>();

        }

        /// <summary>
        /// 按Id查询用户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<JsonView> GetUserById(string id)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            return await (await _http.GetAsync(apiUri + "/" + id)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<JsonView> DelUser(string id)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // The id is appended as one more path segment, so the DELETE goes to apiUri/{id}.
            return await (await _http.DeleteAsync(apiUri + "/" + id)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<JsonView> ChangePassword(string id, ChangePasswordDto model)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Password change is a PUT to apiUri/changepassword/{id} with the model serialized as
            // the JSON body.
            return await (await _http.PutAsJsonAsync(apiUri + "/changepassword/" + id, model)).Content.ReadFromJsonAsync<JsonView>();
        }
    }
}
