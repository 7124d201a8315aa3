/*
 * Wraps the certificate endpoints of the web API: create, paged list, fetch by id, update, delete,
 * and two POST-based searches. The create, read, update and delete methods read the stored token,
 * set it as the bearer header on the shared HttpClient, then send the request. The two search
 * methods set no header and send with whatever the client holds at that moment. Each response body
 * is deserialized into a JsonView without checking the status code.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;

using Blazored.LocalStorage;

using Microsoft.Extensions.Configuration;

using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Services.Auth;

namespace NET6.UI.Services.CertService
{
    public class CertService : ICertService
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
        public CertService(ILocalStorageService localStorage, HttpClient http, IAuthService authService, IConfiguration configuration)
        {
            _localStorage = localStorage;
            _http = http;
            _authService = authService;
            _configuration = configuration;

            // The route base is built once per instance from ApiSettings:BaseUri, and every
            // request below is relative to it.
            apiUri = _configuration.GetSection("ApiSettings:BaseUri").Value + "/api/cert";
        }

        /// <summary>
        /// 添加证书
        /// </summary>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        public async Task<JsonView> AddCert(CertDto inputDto)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            // Replace removes any double quotes around the stored string so only the token goes
            // into the header; the ?? "" means Replace never runs on null when nothing is stored.
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            return await (await _http.PostAsJsonAsync(apiUri, inputDto)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 获取证书列表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="size"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public async Task<JsonView> GetCertList(int page, int size, string keyword)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Paging and the keyword travel in the query string, so page 2 with size 10 and keyword
            // "C-1" requests apiUri?page=2&size=10&keyword=C-1.
            return await (await _http.GetAsync($"{apiUri}?page={page}&size={size}&keyword={Uri.EscapeDataString(keyword)}")).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 按Id查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<JsonView> GetCertById(string id)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // The id is appended unencoded as one more path segment.
            return await (await _http.GetAsync(apiUri + "/" + id)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<JsonView> UpdateCert(string id, CertDto input)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Update is a PUT to apiUri/{id} carrying the whole CertDto as JSON.
            return await (await _http.PutAsJsonAsync(apiUri + "/" + id, input)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<JsonView> DelCert(string id)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Delete goes to apiUri/{id}, and the reply body is still read as a JsonView whatever
            // the status.
            return await (await _http.DeleteAsync(apiUri + "/" + id)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 属性查询证书
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<JsonView> SearchCert(SearchDto input)
        {
            // This request goes out with the Authorization header left by the last call that set
            // one on this HttpClient, or with none if no call has.
            return await (await _http.PostAsJsonAsync(apiUri + "/search", input)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 表达式查询证书
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<JsonView> QueryCert(QueryDto input)
        {
            // The expression query goes to apiUri/query and, like SearchCert, reuses the client's
            // current header.
            return await (await _http.PostAsJsonAsync(apiUri + "/query", input)).Content.ReadFromJsonAsync<JsonView>();
        }
    }
}
