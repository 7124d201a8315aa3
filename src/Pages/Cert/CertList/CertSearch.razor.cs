/*
 * Runs the certificate search page. On load it fetches the certificate categories and turns them
 * into id-to-name pairs for the category dropdown. On search it sends the chosen category ids and
 * month range to the certificate service, then parses the returned JSON into CertView rows for the
 * results table. The form model, the category map and the result array are the state shared
 * between the markup and these handlers.
 */
using AntDesign;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using NET6.UI.Services.CertService;
using NET6.Domain.ViewModels;
using NET6.UI.Services.CategoryService;
using NET6.Infrastructure.Tools;
using NET6.Domain.Dtos;
using NET6.Domain;

namespace NET6.UI.Pages.Cert.CertList
{
    [Route("/admin/cert/search")]
    public partial class CertSearch
    {
        [Inject]
        public Blazored.LocalStorage.ILocalStorageService _LocalStorageService { get; set; }
        [Inject]
        public ICertService _CertService { get; set; }
        [Inject]
        public HttpClient _Client { get; set; }
        [Inject]
        public ICategoryService _CategoryService { get; set; }
        [Inject]
        private MessageService _Message { get; set; }
        [Inject]
        private IConfiguration _Configuration { get; set; }
        public JsonSerializerOptions JsonSerializerOptions { get; set; } = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new DatetimeJsonConverter() }
        };
        private List<CertCategoryView> _categoryList;
        /// <summary>
        /// Keyed by category Id with CategoryName as the value; the markup renders one SelectOption
        /// per entry, so the values the user selects are ids.
        /// </summary>
        private Dictionary<string, string> _items = new Dictionary<string, string>();
        private SearchModel _model = new SearchModel();
        /// <summary>
        /// Starts as an empty array so the table has a data source before the first search.
        /// </summary>
        public CertView[] CertViews { get; set; } = new CertView[0];

        protected override async Task OnInitializedAsync()
        {
            _categoryList = (await _CategoryService.GetCertCategorys()).data ?? new List<CertCategoryView>();
            foreach (var category in _categoryList)
            {
                // Dictionary.Add throws on a repeated key, so the category ids from the service
                // must be unique.
                _items.Add(category.Id, category.CategoryName);
            }
        }

        void OnFinish()
        {
            Console.WriteLine("finish");
        }

        void OnFinishFailed()
        {
            Console.WriteLine("finishFail");
        }

        async Task HandleSubmit()
        {
            // If the user never picks a category, Categories stays null and CategoryIds is sent as
            // null.
            JsonView jsonView = await _CertService.QueryCert(new QueryDto() { CategoryIds = _model.Categories?.ToArray(), DateTimes = _model.DateTimes });

            // The string form of Data is parsed with the case-insensitive options and the date
            // converter declared above; a reply without data gives no rows.
            CertViews = JsonSerializer
                .Deserialize<CertView[]>(jsonView.Data?.ToString() ?? "[]", JsonSerializerOptions).ToArray();
            StateHasChanged();
        }

        private class SearchModel
        {
            public IEnumerable<string> Categories { get; set; }
            public DateTime[] DateTimes { get; set; } = new DateTime[] { CommonFun.MonthStart(DateTime.Now), CommonFun.MonthEnd(DateTime.Now) };
        }
    }
}
