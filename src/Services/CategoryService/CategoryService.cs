/*
 * Wraps the certificate-category endpoints: list, add, delete, fetch by id and update. Each method
 * reads the stored token, uses an empty string when none is stored, sets it as the bearer header
 * on the shared HttpClient, then sends the request. Only the list call checks the status code. The
 * others deserialize whatever body comes back into a JsonView.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http.Json;

using Blazored.LocalStorage;

using Microsoft.Extensions.Configuration;

using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Services.Auth;

namespace NET6.UI.Services.CategoryService
{
    public class CategoryService : ICategoryService
    {
        private readonly ILocalStorageService _localStorage;
        private readonly HttpClient _http;
        private readonly IAuthService _authService;
        private readonly IConfiguration _configuration;
        public string? AuthToken { get; set; }
        public string apiUri { get; set; } = string.Empty;

        /// <summary>
        /// 依赖注入构造
        /// </summary>
        /// <param name="localStorage"></param>
        /// <param name="http"></param>
        /// <param name="authService"></param>
        /// <param name="configuration"></param>
        public CategoryService(ILocalStorageService localStorage, HttpClient http, IAuthService authService, IConfiguration configuration)
        {
            _localStorage = localStorage;
            _http = http;
            _authService = authService;
            _configuration = configuration;
            // The route base for every call below is read once, at construction, from
            // ApiSettings:BaseUri.
            apiUri = _configuration.GetSection("ApiSettings:BaseUri").Value + "/api/category";
        }

        /// <summary>
        ///  获取Certificate Category
        /// </summary>
        /// <returns></returns>
        public async Task<ResponseView<List<CertCategoryView>>> GetCertCategorys()
        {
            // The ?? "" means Replace never runs on null when nothing is stored.
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            var result = await _http.GetAsync(new Uri(apiUri));
            // On a non-success status the body is not read, and the caller gets a newly
            // constructed ResponseView with whatever defaults that type has.
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<ResponseView<List<CertCategoryView>>>();
            }
            else
                return new ResponseView<List<CertCategoryView>>();
        }

        /// <summary>
        /// 添加Certificate Category
        /// </summary>
        /// <param name="categoryDto"></param>
        /// <returns></returns>
        public async Task<JsonView> AddCertCategory(CertCategoryDto categoryDto)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            // The header is set on the client's default headers, so it stays in place for later
            // requests through the same HttpClient.
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Add posts the category as JSON to the route base.
            return await (await _http.PostAsJsonAsync(apiUri, categoryDto)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 删除Certificate Category
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public async Task<JsonView> DelCertCategory(string Id)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Delete targets apiUri/{Id}, with Id appended as given.
            return await (await _http.DeleteAsync(apiUri + "/" + Id)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 按Id查询Certificate Category
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public async Task<JsonView> GetCertCategory(string Id)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Fetching a single category returns the raw JsonView, not a typed ResponseView like
            // the list call.
            return await (await _http.GetAsync(apiUri + "/" + Id)).Content.ReadFromJsonAsync<JsonView>();
        }

        /// <summary>
        /// 更新CertCategory
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="categoryDto"></param>
        /// <returns></returns>
        public async Task<JsonView> UpdateCertCategory(string Id, CertCategoryDto categoryDto)
        {
            var authToken = await _localStorage.GetItemAsStringAsync("authToken") ?? "";
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Replace("\"", ""));
            // Update is a PUT to apiUri/{Id} carrying the full CertCategoryDto as JSON.
            return await (await _http.PutAsJsonAsync(apiUri + "/" + Id, categoryDto)).Content.ReadFromJsonAsync<JsonView>();
        }
    }
}
