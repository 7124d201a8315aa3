/*
 * Renders an admin page that lists certificates in a paged table and lets the user add, edit and
 * delete them through two modal forms. OnInitializedAsync reads the stored token and the category
 * list, then GetCertViews loads the first page; each successful add, edit or delete and each page
 * change calls GetCertViews again. The add and edit modals share one form builder, CertForm, which
 * binds either model or _editModel, and they also share the loading flag, UploadHeader and
 * BeforeUpload. File uploads go from the Upload component straight to the API, and the returned
 * path is stored on the bound model and turned into a preview URL.
 */
using AntDesign;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using OneOf;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using NET6.Infrastructure.Tools;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Services.CategoryService;
using NET6.UI.Services.CertService;

namespace NET6.UI.Pages.Cert.CertList
{
    /// <summary>
    /// Routed at the admin certificate list path. All markup comes from the BuildRenderTree
    /// override below, so every element, attribute and sequence number is written in code.
    /// </summary>
    [Route("/admin/cert/cert-list")]
    public class CertList : ComponentBase
    {

        /// <summary>
        /// Model for a search form: two free-text fields, a layout that starts as horizontal, a
        /// date range and a category id. DateTimes starts with two entries, both holding the time
        /// the instance was created.
        /// </summary>
        public class Model
        {
            public string FieldA { get; set; }

            public string FieldB { get; set; }

            public string Layout { get; set; } = FormLayout.Horizontal;

            public DateTime?[] DateTimes { get; set; } = new DateTime?[] { DateTime.Now, DateTime.Now };

            /// <summary>
            /// 证书分类
            /// </summary>
            public string SearchCategoryId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Supplies ApiSettings:BaseUri, which becomes ApiUri. ApiUri is the prefix for the upload
        /// endpoint and for every preview image URL.
        /// </summary>
        [Inject]
        private IConfiguration Configuration { get; set; }

        [Inject]
        private MessageService _message { get; set; }

        [Inject]
        public ILocalStorageService _LocalStorageService { get; set; }

        [Inject]
        public ICertService _CertService { get; set; }
        /// <summary>
        /// GetCertViews sets the Bearer token on this client's default headers, so the header stays
        /// on every later request sent through the same instance.
        /// </summary>
        [Inject]
        public HttpClient _Client { get; set; }
        [Inject]
        public ICategoryService _CategoryService { get; set; }

        /// <summary>
        /// Read from local storage once, in OnInitializedAsync. It feeds both the HttpClient
        /// Authorization header and the upload header, and stays empty when no token is stored.
        /// </summary>
        public string _token { get; set; } = string.Empty;

        /// <summary>
        /// Current page of rows for the table. It starts empty, so a render before the data arrives
        /// shows no rows.
        /// </summary>
        public CertView[] CertViews { get; set; } = new CertView[] { };
        /// <summary>
        /// _PageIndex is 1-based. Together with _PageSize it goes both to the table and to
        /// GetCertList, and PageIndexChanged updates both values.
        /// </summary>
        public int _PageIndex { get; set; } = 1;

        public int _PageSize { get; set; } = 15;
        /// <summary>
        /// Passed to GetCertList on each load; nothing in this class changes it from the empty
        /// string.
        /// </summary>
        public string Keyword { get; set; } = "";
        /// <summary>
        /// ApiUri and _token are set before GetCertViews runs, because the list request needs the
        /// token for its Authorization header.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            ApiUri = Configuration.GetSection("ApiSettings:BaseUri").Value;
            var saveTokenResult =
                await _LocalStorageService.GetItemAsStringAsync("authToken");
            // GetItemAsStringAsync returns the stored text as is, so a token saved as a JSON
            // string keeps its quotes. Stripping every double quote turns "abc" into abc, and a
            // missing item becomes the empty string.
            _token = (saveTokenResult ?? string.Empty).Replace("\"", "");


            var result = await _CategoryService.GetCertCategorys();
            _categoryList = result.data;
            // _items holds each category name once. When the service returns null data, both
            // _categoryList and _items end up null.
            _items =
                   _categoryList?.Select(p => p.CategoryName)
                             .Distinct()
                             .ToArray();
            await GetCertViews();
        }
        /// <summary>
        /// _Total is the overall row count from the last load and feeds the table's Total
        /// attribute.
        /// </summary>
        public int _Total { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// Loads the page given by _PageIndex and _PageSize and replaces CertViews wholesale. The
        /// response's Data is turned back into JSON text with ToString, then deserialized with the
        /// case-insensitive options, so property names in any casing map onto CertView.
        /// </summary>
        private async Task GetCertViews()
        {

            _Client.DefaultRequestHeaders.Authorization =
                 new AuthenticationHeaderValue("Bearer",
                     _token);
            var result = await _CertService.GetCertList(_PageIndex, _PageSize, Keyword);
            // A missing Count becomes 0.
            _Total = result.Count.GetValueOrDefault();
            CertViews = JsonSerializer.Deserialize<CertView[]>(result.Data.ToString(), JsonSerializerOptions).ToArray();

            // InvokeAsync runs the re-render on the renderer's context, so this works whether
            // GetCertViews was reached from initialization or from an event handler.
            await InvokeAsync(StateHasChanged);
        }



     

        public string ApiUri { get; set; } = "";

        /// <summary>
        /// Shared by every deserialization in this class. Case-insensitive matching lets camelCase
        /// API fields fill PascalCase properties, and the registered converter is applied to
        /// date-time values.
        /// </summary>
        public JsonSerializerOptions JsonSerializerOptions { get; set; } = new JsonSerializerOptions
        {
            //  SetPropertyNameCaseInsensitive 为true表示忽略大小写
            PropertyNameCaseInsensitive = true,
            Converters = { new DatetimeJsonConverter() }
        };

        /// <summary>
        /// Headers the Upload component sends. BeforeUpload adds Authorization the first time a
        /// file is chosen, and both forms pass this same dictionary.
        /// </summary>
        public Dictionary<string, string> UploadHeader { get; set; } =
                   new Dictionary<string, string>();
        /// <summary>
        /// Controls the add modal. ShowModal opens it; a successful AddHandleOk, AddHandleCancel
        /// and OnFinish close it.
        /// </summary>
        private bool _addVisible;
        /// <summary>
        /// Preview URL for the add form's upload. When it is empty, the upload area shows the icon
        /// and the Upload text instead of an image.
        /// </summary>
        private string imageUrl = string.Empty;

        /// <summary>
        /// True only while a file upload reports the Uploading state. The Loading attribute of both
        /// forms and the upload icon all read this single flag.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Filled by the reference capture in CertForm after the add form first renders;
        /// AddHandleOk relies on it being set.
        /// </summary>
        private Form<CertDto> _form;

        /// <summary>
        /// Bound model for the add form. Its dates start at today, so the pickers do not show
        /// DateTime's default value.
        /// </summary>
        private CertDto model = new CertDto()
        {
            ExpireDate = DateTime.Today,
            IssueDate = DateTime.Today
        };

        /// <summary>
        /// Runs before each upload and cancels it by returning false. Type and size are checked
        /// separately and each failure shows its own message, so one file can produce both
        /// messages.
        /// </summary>
        private bool BeforeUpload(UploadFileItem file)
        {
            // Dictionary.Add throws on a duplicate key, so the header is added only once. Later
            // calls keep the token that was current the first time.
            if (!UploadHeader.ContainsKey("Authorization"))
            {
                UploadHeader.Add("Authorization", "Bearer " + _token);
            }
            var isJpgOrPng = file.Type == "image/jpeg" || file.Type ==
            "image/png" || file.Type == "application/pdf";
            if (!isJpgOrPng)
            {
                _message.Error("You can only upload JPG/PNG/PDF file!");
            }
            // Integer division truncates. 2,097,151 bytes gives 2047 and then 1, which passes;
            // 2,097,152 bytes gives 2048 and then 2, which fails. The limit is therefore anything
            // below 2 MiB.
            var isLt2M = file.Size / 1024 / 1024 < 2;
            if (!isLt2M)
            {
                _message.Error("Image must smaller than 2MB!");
            }
            return isJpgOrPng && isLt2M;
        }

        /// <summary>
        /// Called on each state change of the add form's upload. On success the response's Data is
        /// kept as is in model.CertUir, while the preview URL uses the bracket-free and quote-free
        /// form that getImage returns.
        /// </summary>
        private void HandleChange(UploadInfo fileinfo)
        {
            loading = fileinfo.File.State == UploadState.Uploading;

            if (fileinfo.File.State == UploadState.Success)
            {
                var response = fileinfo.File.GetResponse<JsonView>(null);

                _message.Info(response.Data.ToString());
                // For a Data of ["/files/a.png"], getImage yields /files/a.png, and the preview
                // becomes ApiUri followed by that path.
                imageUrl = ApiUri + getImage(response.Data.ToString());
                model.CertUir = response.Data?.ToString();
            }

            // Re-render without awaiting, so the preview and the loading icon update.
            InvokeAsync(StateHasChanged);
        }

        private void OnFinishFailed(EditContext editContext)
        {
            Console.WriteLine($"Failed:{JsonSerializer.Serialize(model)}");
        }

        private void toggle(bool value)
        {
            loading = value;
        }

        private void ShowModal()
        {
            _addVisible = true;
        }

        private void HandleCancel(MouseEventArgs e)
        {
            Console.WriteLine("e");
            _addVisible = false;
        }

        /// <summary>
        /// Passed to the add form as its OnFinish callback; it hides the add modal.
        /// </summary>
        private void OnFinish(EditContext editContext)
        {
            Console.WriteLine("e");
            _addVisible = false;
        }

        private void HandleOk(MouseEventArgs e)
        {
            _form.Submit();
        }

        /// <summary>
        /// Wired as the add modal's OK button. The save runs only when Validate passes. On a 200
        /// code the modal closes, model and imageUrl are reset so the next add starts blank, and
        /// the list reloads. Any other code leaves the form filled so the user can try again.
        /// </summary>
        private async Task AddHandleOk()
        {
            _form.Submit();

            if (_form.Validate())
            {
                var res = await _CertService.AddCert(model);

                if (res.Code == 200)
                {


                    await _message.Success($"Cert added success.");
                    _addVisible = false;
                    // The fresh CertDto replaces the instance the form was bound to; the next
                    // render passes it to CertForm as the new Model.
                    model = new CertDto();
                    imageUrl = string.Empty;
                    await GetCertViews();
                }
                else
                {
                    await _message.Error($"Cert add fail.");
                }
            }
        }

        private void AddHandleCancel()
        {
            _addVisible = false;
        }




        /// <summary>
        /// Controls the edit modal. Edit opens it; a successful EditHandleOk and EditHandleCancel
        /// close it.
        /// </summary>
        private bool _editVisible;

        /// <summary>
        /// Id of the certificate open in the edit modal. Edit sets it, and EditHandleOk reads it as
        /// the update target.
        /// </summary>
        public string EditId { get; set; } = string.Empty;

        /// <summary>
        /// Loads one certificate and copies its fields one by one onto the existing _editModel, so
        /// the edit form keeps the same model object and re-renders with the loaded values.
        /// </summary>
        private async Task Edit(string contextId)
        {
            var res = await _CertService.GetCertById(contextId);

            if (res.Code == 200)
            {
                // Inside this block, the local variable named model hides the add form's field of
                // the same name; only _editModel is written here.
                var model = JsonSerializer.Deserialize<CertView>(res.Data?.ToString(), JsonSerializerOptions);

                EditId = contextId;
                _editModel.CertNo = model.CertNo;



                _editModel.CertCategoryId = model.CertCategoryId;


                _editModel.OwnerId = model.OwnerId;
                _editModel.OwnerName = model.OwnerName;
                _editModel.FromTime = model.FromTime;
                _editModel.ToTime = model.ToTime;
                _editModel.IssueDate = model.IssueDate;
                _editModel.ExpireDate = model.ExpireDate;
                _editModel.Searchable = model.Searchable;
                _editModel.Status = model.Status;

                _editModel.CertUir = model.CertUir;
                // An empty CertUir keeps the icon placeholder. Otherwise the stored value, which
                // can still carry brackets and quotes, goes through getImage as in the upload
                // handlers.
                EditImageUri = string.IsNullOrEmpty(model.CertUir) ? string.Empty : ApiUri + getImage(model.CertUir);
            }

            // This runs after the if, so the modal opens for any response code. On a non-200 reply
            // it shows whatever _editModel held before.
            _editVisible = true;
        }



        /// <summary>
        /// Removes every [, ] and double quote, so a JSON array holding one path becomes the bare
        /// path. An array of two paths such as ["a","b"] becomes a,b.
        /// </summary>
        private string getImage(string? certCertUir)
        {
            return certCertUir.Replace("[", "").Replace("]", "").Replace("\"", "");
        }

        /// <summary>
        /// Called only after the user confirms the Popconfirm in BuildActions. Success reloads the
        /// current page, and both outcomes are reported with Info messages.
        /// </summary>
        private async Task Delete(string contextId)
        {
            var res = await _CertService.DelCert(contextId);
            if (res.Code == 200)
            {
                await _message.Info($"Cert delete success.");
                await GetCertViews();
            }
            else
            {
                await _message.Info($"Cert delete fail.");
            }
        }

        /// <summary>
        /// Replaced by a fresh CertDto after a successful update, so a later Edit copies the loaded
        /// values into an empty object.
        /// </summary>
        public CertDto _editModel { get; set; } = new CertDto();
        private Form<CertDto> _editForm;

        /// <summary>
        /// Sends _editModel as the update for EditId. On a 200 code it closes the modal, clears the
        /// model and the preview, and reloads the list. Any other code keeps the modal open with
        /// the entered values.
        /// </summary>
        private async Task EditHandleOk()
        {
            var res = await _CertService.UpdateCert(EditId, _editModel);
            if (res.Code == 200)
            {
                await _message.Info($"Cert update success.");
                _editVisible = false;
                _editModel = new CertDto();
                EditImageUri = string.Empty;
                await GetCertViews();
            }
            else
            {
                await _message.Error($"Cert update fail.");
            }
        }

        private void EditHandleCancel()
        {
            _editVisible = false;
        }

        private void OnEditFinish()
        {
            _message.Info("edit finish");
        }

        private void OnEditFinishFailed()
        {
            _message.Info("OnEditFinishFailed");
        }

        /// <summary>
        /// Preview URL for the edit form's upload. Edit sets it from the stored value, and
        /// editHandleChange sets it after a new upload.
        /// </summary>
        public string EditImageUri { get; set; } = string.Empty;

        /// <summary>
        /// Edit-form counterpart of HandleChange, writing to _editModel and EditImageUri. Any
        /// exception, such as one from a response without Data, is caught and its message shown
        /// instead of escaping the event handler.
        /// </summary>
        private void editHandleChange(UploadInfo fileinfo)
        {
            try
            {
                loading = fileinfo.File.State == UploadState.Uploading;
                if (fileinfo.File.State == UploadState.Success)
                {
                    var response = fileinfo.File.GetResponse<JsonView>(null);
                    EditImageUri = ApiUri + getImage(response.Data.ToString());
                    _editModel.CertUir = response.Data?.ToString();
                }

                InvokeAsync(StateHasChanged);
            }
            catch (System.Exception e)
            {
                _message.Info(e.Message);
            }
        }




        /// <summary>
        /// Category names without duplicates, built in OnInitializedAsync.
        /// </summary>
        private IEnumerable<string> _items;

        /// <summary>
        /// Categories used as the Select data source in both forms. It starts as an empty list, so
        /// the first render has a non-null source.
        /// </summary>
        private IEnumerable<CertCategoryView> _categoryList = new List<CertCategoryView>();

        private void OnSelectedItemChangedHandler()
        {
        }

        private Model smodel = new Model();

        private void sOnFinish(EditContext editContext)
        {

            Console.WriteLine($"Success:{JsonSerializer.Serialize(model)}");
        }

        private void sOnFinishFailed(EditContext editContext)
        {
            Console.WriteLine($"Failed:{JsonSerializer.Serialize(model)}");
        }

        /// <summary>
        /// The table reports the new page and page size together. Both are stored before reloading,
        /// so a page-size change also refetches with the new size.
        /// </summary>
        private async Task PageIndexChanged(PaginationEventArgs args)
        {
            _PageIndex = args.Page;
            _PageSize = args.PageSize;

            await GetCertViews();
        }

        /// <summary>
        /// Builds the page top to bottom: the page container with breadcrumb and Add button, the
        /// table, UseAuth, the add modal, a style block for the upload box, then the edit modal.
        /// Sequence numbers are fixed literals so Blazor's diff can match each node between
        /// renders, and the helpers wrap their output in regions so they can restart at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.ProLayout.PageContainer>(0);
            builder.AddAttribute(1, "Title", "Cert List");
            builder.AddAttribute(2, "Breadcrumb", (RenderFragment)BuildBreadcrumb);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildAddCard);
            builder.CloseComponent();

            // The table gets only the current page as DataSource, with _Total as the overall
            // count; page changes come back through PageIndexChanged.
            builder.OpenComponent<Table<CertView>>(4);
            builder.AddAttribute(5, "DataSource", CertViews);
            builder.AddAttribute(6, "PageIndex", _PageIndex);
            builder.AddAttribute(7, "PageSize", _PageSize);
            builder.AddAttribute(8, "Total", _Total);
            builder.AddAttribute(9, "OnPageIndexChange", EventCallback.Factory.Create<PaginationEventArgs>(this, PageIndexChanged));
            // The table calls this fragment with each row's CertView, so every column template
            // below sees that row as context.
            builder.AddAttribute(10, "ChildContent", (RenderFragment<CertView>)(context => columns => BuildColumns(columns, context)));
            builder.CloseComponent();

            builder.OpenComponent<UseAuth>(11);
            builder.CloseComponent();

            // Both modals use CertForm. They differ in model, callbacks, preview URL, and which
            // field receives the captured form reference.
            AddCertModal(builder, 12, "Add", _addVisible,
                EventCallback.Factory.Create<MouseEventArgs>(this, AddHandleOk),
                EventCallback.Factory.Create<MouseEventArgs>(this, AddHandleCancel),
                CertForm(model,
                    EventCallback.Factory.Create<EditContext>(this, OnFinish),
                    EventCallback.Factory.Create<EditContext>(this, OnFinishFailed),
                    EventCallback.Factory.Create<UploadInfo>(this, HandleChange),
                    imageUrl,
                    form => _form = form));

            // Sizes the upload box to 256 by 128 pixels; AddUpload puts the avatar-uploader class
            // on the Upload.
            builder.AddMarkupContent(13,
                "<style>\r\n    .avatar-uploader > .ant-upload {\r\n        width: 256px;\r\n        height: 128px;\r\n        max-height: 128px;\r\n    }\r\n</style>");

            AddCertModal(builder, 14, "Edit", _editVisible,
                EventCallback.Factory.Create<MouseEventArgs>(this, EditHandleOk),
                EventCallback.Factory.Create<MouseEventArgs>(this, EditHandleCancel),
                CertForm(_editModel,
                    EventCallback.Factory.Create<EditContext>(this, OnEditFinish),
                    EventCallback.Factory.Create<EditContext>(this, OnEditFinishFailed),
                    EventCallback.Factory.Create<UploadInfo>(this, editHandleChange),
                    EditImageUri,
                    form => _editForm = form));
        }

        /// <summary>
        /// Three breadcrumb items, each in its own region numbered 0 to 2.
        /// </summary>
        private void BuildBreadcrumb(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Breadcrumb>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(items =>
            {
                AddBreadcrumbItem(items, 0, "Home");
                AddBreadcrumbItem(items, 1, "Certificate");
                AddBreadcrumbItem(items, 2, "Certificate List ");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Opening a region gives the item its own sequence space, so every call can use 0 and 1
        /// inside it without clashing.
        /// </summary>
        private static void AddBreadcrumbItem(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BreadcrumbItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item => item.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Card holding the dashed, full-width Add button, which opens the add modal through
        /// ShowModal.
        /// </summary>
        private void BuildAddCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "standardList");
            builder.OpenComponent<Card>(2);
            builder.AddAttribute(3, "Class", "listCard");
            builder.AddAttribute(4, "Title", "Certificate List");
            builder.AddAttribute(5, "Style", "margin-top: 24px;");
            builder.AddAttribute(6, "BodyStyle", "padding: 0 32px 40px 32px");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<Button>(0);
                card.AddAttribute(1, "Type", "dashed");
                card.AddAttribute(2, "Style", "width: 100%; margin-bottom: 8px;");
                card.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowModal));
                card.AddAttribute(4, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<Icon>(0);
                    button.AddAttribute(1, "Type", "plus");
                    button.AddAttribute(2, "Theme", "outline");
                    button.CloseComponent();
                    button.AddContent(3, "Add");
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The CertNo column replaces the default cell with the row's number inside an a element.
        /// The four other data columns use AddPropertyColumn with region numbers 3 to 6, and only
        /// the two dates are sortable.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder, CertView context)
        {
            builder.OpenComponent<PropertyColumn<CertView, string>>(0);
            builder.AddAttribute(1, "Property", (Expression<Func<CertView, string>>)(c => c.CertNo));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(0, "a");
                cell.AddContent(1, context.CertNo);
                cell.CloseElement();
            }));
            builder.CloseComponent();

            AddPropertyColumn(builder, 3, c => c.OwnerName);
            AddPropertyColumn(builder, 4, c => c.OwnerId);
            AddPropertyColumn(builder, 5, c => c.IssueDate, true);
            AddPropertyColumn(builder, 6, c => c.ExpireDate, true);

            builder.OpenComponent<ActionColumn>(7);
            builder.AddAttribute(8, "Title", "Action");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(actions => BuildActions(actions, context)));
            builder.CloseComponent();
        }

        /// <summary>
        /// TProp is inferred from the lambda, so string and DateTime properties each get a
        /// PropertyColumn of the matching type. Sortable is added only when requested; otherwise
        /// the column's own default applies.
        /// </summary>
        private static void AddPropertyColumn<TProp>(RenderTreeBuilder builder, int sequence, Expression<Func<CertView, TProp>> property, bool sortable = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<PropertyColumn<CertView, TProp>>(0);
            builder.AddAttribute(1, "Property", property);
            if (sortable)
            {
                builder.AddAttribute(2, "Sortable", true);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each row gets an Edit button and a Delete button. The lambdas capture that row's Id, so
        /// the handler acts on the row that was clicked. Delete sits inside a Popconfirm and runs
        /// only on Yes.
        /// </summary>
        private void BuildActions(RenderTreeBuilder builder, CertView context)
        {
            builder.OpenComponent<Space>(0);
            // Size takes a OneOf, so the string is cast explicitly; a plain string would not match
            // the parameter's type when it is set.
            builder.AddAttribute(1, "Size", (OneOf<string, (string, string)>)"middle");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<SpaceItem>(0);
                space.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(0);
                    item.AddAttribute(1, "Type", "primary");
                    item.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context.Id)));
                    item.AddAttribute(3, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Edit")));
                    item.CloseComponent();
                }));
                space.CloseComponent();

                space.OpenComponent<SpaceItem>(2);
                space.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Popconfirm>(0);
                    item.AddAttribute(1, "Title", "Sure to delete?");
                    item.AddAttribute(2, "OnConfirm", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                    item.AddAttribute(3, "OkText", "Yes");
                    item.AddAttribute(4, "CancelText", "No");
                    item.AddAttribute(5, "ChildContent", (RenderFragment)(confirm =>
                    {
                        confirm.OpenComponent<Button>(0);
                        confirm.AddAttribute(1, "Danger", true);
                        confirm.AddAttribute(2, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Delete")));
                        confirm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                space.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a Modal in its own region. visible decides whether it shows, and the OK and cancel
        /// callbacks are the page's handlers for that modal.
        /// </summary>
        private static void AddCertModal(RenderTreeBuilder builder, int sequence, string title, bool visible,
            EventCallback<MouseEventArgs> onOk, EventCallback<MouseEventArgs> onCancel, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Modal>(0);
            builder.AddAttribute(1, "Title", title);
            builder.AddAttribute(2, "Visible", visible);
            builder.AddAttribute(3, "OnOk", onOk);
            builder.AddAttribute(4, "OnCancel", onCancel);
            builder.AddAttribute(5, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment that renders a Form bound to formModel. The child content is a
        /// template that receives the form's model as context, so field bindings write straight
        /// into formModel. The reference capture hands the created Form to captureForm, which
        /// stores it in _form or _editForm.
        /// </summary>
        private RenderFragment CertForm(CertDto formModel, EventCallback<EditContext> onFinish, EventCallback<EditContext> onFinishFailed,
            EventCallback<UploadInfo> onUploadChange, string imageUri, Action<Form<CertDto>> captureForm) => builder =>
        {
            builder.OpenComponent<Form<CertDto>>(0);
            builder.AddAttribute(1, "Loading", loading);
            builder.AddAttribute(2, "Model", formModel);
            // Label and input widths as grid spans out of 24: 8 for the label and 16 for the
            // input. The explicit OneOf cast is needed here as it is for Size.
            builder.AddAttribute(3, "LabelColSpan", (OneOf<string, int>)8);
            builder.AddAttribute(4, "WrapperColSpan", (OneOf<string, int>)16);
            builder.AddAttribute(5, "OnFinish", onFinish);
            builder.AddAttribute(6, "OnFinishFailed", onFinishFailed);
            builder.AddAttribute(7, "ChildContent", (RenderFragment<CertDto>)(context => fields => BuildCertFields(fields, context, imageUri, onUploadChange)));
            // The capture runs once the Form is created during render, so _form and _editForm are
            // null until each modal's form has rendered once.
            builder.AddComponentReferenceCapture(8, component => captureForm((Form<CertDto>)component));
            builder.CloseComponent();
        };

        /// <summary>
        /// Lays out ten labeled items in a fixed order, each in a region numbered 0 to 9. Every
        /// input writes back into context, which is the model the form was given.
        /// </summary>
        private void BuildCertFields(RenderTreeBuilder builder, CertDto context, string imageUri, EventCallback<UploadInfo> onUploadChange)
        {
            AddFormItem(builder, 0, "CertNo", item => AddInput(item, context.CertNo, value => context.CertNo = value, () => context.CertNo));
            AddFormItem(builder, 1, "CertCategory", item => AddCategorySelect(item, context));
            AddFormItem(builder, 2, "OwnerName", item => AddInput(item, context.OwnerName, value => context.OwnerName = value, () => context.OwnerName));
            AddFormItem(builder, 3, "OwnerId", item => AddInput(item, context.OwnerId, value => context.OwnerId = value, () => context.OwnerId));
            AddFormItem(builder, 4, "StartDate", item => AddDatePicker(item, context.FromTime, value => context.FromTime = value, () => context.FromTime));
            AddFormItem(builder, 5, "FinishDate", item => AddDatePicker(item, context.ToTime, value => context.ToTime = value, () => context.ToTime));
            AddFormItem(builder, 6, "IssueDate", item => AddDatePicker(item, context.IssueDate, value => context.IssueDate = value, () => context.IssueDate));
            AddFormItem(builder, 7, "ExpireDate", item => AddDatePicker(item, context.ExpireDate, value => context.ExpireDate = value, () => context.ExpireDate));
            AddFormItem(builder, 8, "SearchAble", item =>
            {
                item.OpenComponent<Switch>(0);
                AddBinding(item, 1, context.Searchable, value => context.Searchable = value, () => context.Searchable);
                item.CloseComponent();
            });
            AddFormItem(builder, 9, "Cert Upload", item => AddUpload(item, imageUri, onUploadChange));
        }

        private static void AddFormItem(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FormItem>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddBinding<TValue>(RenderTreeBuilder builder, int sequence, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression)
        {
            builder.AddAttribute(sequence, "Value", value);
            builder.AddAttribute(sequence + 1, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddAttribute(sequence + 2, "ValueExpression", valueExpression);
        }

        private void AddInput(RenderTreeBuilder builder, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<Input<string>>(0);
            AddBinding(builder, 1, value, setValue, valueExpression);
            builder.CloseComponent();
        }

        private void AddDatePicker(RenderTreeBuilder builder, DateTime value, Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
        {
            builder.OpenComponent<DatePicker<DateTime>>(0);
            AddBinding(builder, 1, value, setValue, valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Offers the loaded categories, with each one's Id as the value and CategoryName as the
        /// label. DefaultValue is the first category's Id, or null when the list is null or empty.
        /// </summary>
        private void AddCategorySelect(RenderTreeBuilder builder, CertDto context)
        {
            builder.OpenComponent<Select<string, CertCategoryView>>(0);
            builder.AddAttribute(1, "DataSource", _categoryList);
            builder.AddAttribute(2, "DefaultValue", _categoryList?.FirstOrDefault()?.Id);
            builder.AddAttribute(3, "ValueName", "Id");
            builder.AddAttribute(4, "LabelName", "CategoryName");
            builder.AddAttribute(5, "Style", "width:120px");
            builder.AddAttribute(6, "OnSelectedItemChanged", EventCallback.Factory.Create<CertCategoryView>(this, OnSelectedItemChangedHandler));
            AddBinding(builder, 7, context.CertCategoryId, value => context.CertCategoryId = value, () => context.CertCategoryId);
            builder.CloseComponent();
        }

        /// <summary>
        /// The Upload posts each chosen file itself, as form field avatar, to the API's upload
        /// endpoint with UploadHeader attached. BeforeUpload can cancel the upload, and onChange
        /// receives each state change. With ShowUploadList off, the preview in the child content is
        /// the only sign of the file.
        /// </summary>
        private void AddUpload(RenderTreeBuilder builder, string imageUri, EventCallback<UploadInfo> onChange)
        {
            builder.OpenComponent<Upload>(0);
            builder.AddAttribute(1, "Action", ApiUri + "/api/upload/file?path=default");
            builder.AddAttribute(2, "Headers", UploadHeader);
            builder.AddAttribute(3, "Method", "post");
            builder.AddAttribute(4, "Name", "avatar");
            builder.AddAttribute(5, "Class", "avatar-uploader");
            builder.AddAttribute(6, "ListType", "picture-card");
            builder.AddAttribute(7, "ShowUploadList", false);
            builder.AddAttribute(8, "BeforeUpload", (Func<UploadFileItem, bool>)BeforeUpload);
            builder.AddAttribute(9, "OnChange", onChange);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => AddUploadPreview(content, imageUri)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the uploaded image when a preview URL is set. Otherwise it shows a plus icon,
        /// which becomes a spinning loading icon while loading is true. The two branches use
        /// separate sequence numbers, 0 to 3 and 4 to 8, so switching between them replaces the
        /// nodes.
        /// </summary>
        private void AddUploadPreview(RenderTreeBuilder builder, string imageUri)
        {
            if (!string.IsNullOrWhiteSpace(imageUri))
            {
                builder.OpenElement(0, "img");
                builder.AddAttribute(1, "src", imageUri);
                builder.AddAttribute(2, "alt", "avatar");
                builder.AddAttribute(3, "style", "width: 100%");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.OpenComponent<Icon>(5);
                builder.AddAttribute(6, "Spin", loading);
                builder.AddAttribute(7, "Type", loading ? "Loading" : "plus");
                builder.CloseComponent();
                builder.AddMarkupContent(8, "<div class=\"ant-upload-text\">Upload</div>");
                builder.CloseElement();
            }
        }
    }
}
