/*
 * Admin page for cert categories, built directly as render-tree code: it loads the category list
 * from the API, shows it in an AntDesign table, and handles add, edit and delete through two modal
 * forms. GetCategoryList is the one loader; it runs at initialization and again after each
 * successful add, edit or delete, sends the stored bearer token, and tries one token refresh
 * before redirecting to login. Each modal has its own DTO and captured form reference, and its
 * visibility flag is read on every render. Edit and delete act on the row Id captured when the
 * table columns are built.
 */
using AntDesign;
using AntDesign.ProLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using NET6.Domain.Dtos;
using NET6.Domain.Enums;
using NET6.Domain.ViewModels;
using NET6.UI.Models;
using NET6.UI.Services.Auth;
using NET6.UI.Services.CategoryService;
using Newtonsoft.Json;
using OneOf;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace NET6.UI.Pages.Cert;

[Route("/admin/cert/cert-category")]
public class CertCategoryList : ComponentBase
{
    #region Items

    [Inject]
    public ICategoryService CategoryService { get; set; }

    [Inject]
    public HttpClient HttpClient { get; set; }

    [Inject]
    private IConfiguration Configuration { get; set; }

    [Inject]
    public Blazored.LocalStorage.ILocalStorageService LocalStorageService { get; set; }

    [Inject]
    public IAuthService AuthService { get; set; }

    [Inject]
    private MessageService _message { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Rebuilt from configuration on every GetCategoryList call, so its initial value is only used
    /// before the first load.
    /// </summary>
    public Uri apiUri { get; set; } = new("/");

    public string msg { get; set; } = "init:";

    #endregion Items

    #region CategoryList

    /// <summary>
    /// Stays null until the first successful load; the table receives it as its DataSource on each
    /// render.
    /// </summary>
    public CertCategoryView[] CertCategoryViews { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await GetCategoryList();
    }

    /// <summary>
    /// Single loader for the table. The retried flag limits it to one refresh-and-retry: a failed
    /// first call refreshes the token and recurses with retried true, and a second failure or a
    /// failed refresh navigates to the login page. Any non-success status takes this path, not just
    /// 401.
    /// </summary>
    private async Task GetCategoryList(bool retried = false)
    {
        // The "/api/category" path is appended to the configured ApiSettings:BaseUri as plain
        // text, so the setting must not end with a slash or the path gets a double slash.
        apiUri = new Uri(Configuration.GetSection("ApiSettings:BaseUri").Value + "/api/category");

        //add Authorization Items
        var token = await LocalStorageService.GetItemAsStringAsync("authToken");

        try
        {
            // The stored value may keep JSON quotes, e.g. "\"abc\"" becomes abc. If no token is
            // stored, Replace throws, the catch clears the key, and the request goes out with
            // whatever header the client already had. The header goes on the injected client's
            // defaults, so later requests through it carry the token too.
            HttpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.Replace("\"", ""));
        }
        catch
        {
            await LocalStorageService.RemoveItemAsync("authToken");
        }

        var response = await HttpClient.GetAsync(apiUri);
        if (response.IsSuccessStatusCode)
        {
            var data = await response.Content.ReadFromJsonAsync<ResponseView<List<CertCategoryView>>>();

            CertCategoryViews = data.data.ToArray();

            // Forces a re-render so the table picks up the new array, including when the load was
            // started from an event handler or the recursive retry.
            StateHasChanged();
        }
        else
        {
            if (!retried && await AuthService.RefreshToken())
            {
                await GetCategoryList(true);
            }
            else
            {
                NavigationManager.NavigateTo("/user/login", false);
            }
        }
    }

    #endregion CategoryList

    #region Edit

    public CertCategoryDto _editModel { get; set; } = new();
    /// <summary>
    /// Id of the row open in the edit modal; Edit sets it and HandleOkEdit sends it with the
    /// update.
    /// </summary>
    public string _editId { get; set; } = string.Empty;

    /// <summary>
    /// Loads one category through CategoryService, takes the string form of the response payload
    /// and parses it with Newtonsoft into a CertCategoryView, then opens the edit modal.
    /// </summary>
    private async Task Edit(string contextId)
    {
        var data = await CategoryService.GetCertCategory(contextId);
        var model = JsonConvert.DeserializeObject<CertCategoryView>(data.Data.ToString());
        if (model != null)
        {
            // Fields are copied into the existing _editModel rather than replacing it, so the
            // Model passed to the edit form keeps the same reference.
            _editId = contextId;
            _editModel.CategoryName = model?.CategoryName;
            _editModel.Status = model.Status;
            _editModel.OrderNo = model.OrderNo;

            _visibleEdit = true;
        }
        else
        {
            await _message.Info("open data error.");
        }
    }

    private NET6.UI.Models.CertCategoryFormModel _model = new();
    private readonly IDictionary<string, ProgressStatus> _pStatus = new Dictionary<string, ProgressStatus>
        {
            { "active", ProgressStatus.Active },
            { "exception", ProgressStatus.Exception },
            { "normal", ProgressStatus.Normal },
            { "success", ProgressStatus.Success }
        };

    private bool _loading;
    private bool _visibleEdit;
    private bool _visibleAdd;

    /// <summary>
    /// Submit runs the form's submit path, whose OnFinish is wired to OnFinishEdit in
    /// BuildRenderTree; Validate then decides whether the update request is sent. A failed update
    /// leaves the modal open and only shows an error.
    /// </summary>
    private async Task HandleOkEdit()
    {
        _editForm.Submit();

        if (_editForm.Validate())
        {
            var result = await CategoryService.UpdateCertCategory(_editId, _editModel);
            if (result.Code == 200)
            {
                await GetCategoryList();
                await _message.Info("Edit category success.");
            }
            else
            {
                await _message.Error("Edit category fail.");
            }
        }
    }

    private void HandleCancelEdit()
    {
        _visibleEdit = false;
    }

    /// <summary>
    /// Replaced by the rendered form instance through the reference capture in BuildFormModal;
    /// HandleOkEdit calls Submit and Validate on that instance.
    /// </summary>
    private AntDesign.Form<CertCategoryDto> _editForm = new();

    /// <summary>
    /// Called when the edit form finishes successfully; it is what closes the edit modal, since
    /// HandleOkEdit never clears _visibleEdit.
    /// </summary>
    private async Task OnFinishEdit()
    {
        _visibleEdit = false;
        await GetCategoryList();
    }

    #endregion Edit

    #region Add

    private void ShowAddModal()
    {
        _visibleAdd = true;
    }

    public CertCategoryDto _addModel = new();
    private AntDesign.Form<CertCategoryDto> _form = new();

    /// <summary>
    /// Same flow as HandleOkEdit, but it closes the modal itself on success and swaps in a fresh
    /// DTO, so the next Add starts with empty fields.
    /// </summary>
    private async Task HandleOkAdd()
    {
        _form.Submit();

        if (_form.Validate())
        {
            var result = await CategoryService.AddCertCategory(_addModel);
            if (result.Code == 200)
            {
                _message.Info("Add category success.");
                _visibleAdd = false;
                await GetCategoryList();
                _addModel = new CertCategoryDto();
            }
            else
            {
                await _message.Info("Add category fail.");
            }
        }
    }

    private void HandleCancelAdd()
    {
        _visibleAdd = false;
    }

    #endregion Add

    #region Del

    /// <summary>
    /// Runs only after the Popconfirm in the action column is confirmed. The list is reloaded only
    /// on success, and a message is shown either way.
    /// </summary>
    private async Task Delete(string contextId)
    {
        var result = await CategoryService.DelCertCategory(contextId);

        if (result.Code == 200)
        {
            await GetCategoryList();
        }
        await _message.Info(result.Code == 200 ? "Delete category success." : "Delete category fail.");
    }

    #endregion Del

    public CertCategoryDto certCategoryDto { get; set; } = new();

    /// <summary>
    /// OnFinish handler for the add form: closes the add modal and reloads the list.
    /// </summary>
    private async Task OnFinish()
    {
        _visibleAdd = false;

        await GetCategoryList();
    }

    private void OnFinishFailed()
    {
    }

    #region Layout

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor can diff renders. UseAuth, the page
    /// container, the table and both modals are siblings at the top level, so the table renders
    /// after the PageContainer rather than inside it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<UseAuth>(0);
        builder.CloseComponent();

        builder.OpenComponent<PageContainer>(1);
        builder.AddAttribute(2, "Title", "Cert Category");
        builder.AddAttribute(3, "Breadcrumb", (RenderFragment)BuildBreadcrumb);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();

        builder.OpenComponent<Table<CertCategoryView>>(5);
        builder.AddAttribute(6, "DataSource", CertCategoryViews);
        // The table calls this fragment per row with that row's item, so each column's custom cell
        // and action buttons see their own row.
        builder.AddAttribute(7, "ChildContent", (RenderFragment<CertCategoryView>)(item => tableBuilder => BuildTableColumns(tableBuilder, item)));
        builder.CloseComponent();

        // Both BuildFormModal calls reuse sequence numbers starting at 0; separate regions keep
        // the two modals' numbers from colliding in the diff.
        builder.OpenRegion(8);
        BuildFormModal(builder, "Edit", _visibleEdit, HandleOkEdit, HandleCancelEdit, _editModel, OnFinishEdit, form => _editForm = form);
        builder.CloseRegion();

        builder.OpenRegion(9);
        BuildFormModal(builder, "Add", _visibleAdd, HandleOkAdd, HandleCancelAdd, _addModel, OnFinish, form => _form = form);
        builder.CloseRegion();
    }

    private void BuildBreadcrumb(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Breadcrumb>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(crumbBuilder =>
        {
            AddBreadcrumbItem(crumbBuilder, 2, "Home");
            AddBreadcrumbItem(crumbBuilder, 4, "Cert");
            AddBreadcrumbItem(crumbBuilder, 6, "Cert Category ");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses two sequence numbers, sequence and sequence+1, which is why the calls above step by
    /// two: 2, 4, 6.
    /// </summary>
    private static void AddBreadcrumbItem(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<BreadcrumbItem>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(0, text)));
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "standardList");
        builder.OpenComponent<Card>(2);
        builder.AddAttribute(3, "Class", "listCard");
        builder.AddAttribute(4, "Title", "CertCategory list");
        builder.AddAttribute(5, "Style", "margin-top: 24px;");
        builder.AddAttribute(6, "BodyStyle", "padding: 0 32px 40px 32px");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<Button>(8);
            cardBuilder.AddAttribute(9, "Type", "dashed");
            cardBuilder.AddAttribute(10, "Style", "width: 100%; margin-bottom: 8px;");
            // Created with this as receiver so the component re-renders after the click, which
            // shows the add modal once _visibleAdd is set.
            cardBuilder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddModal));
            cardBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<Icon>(13);
                buttonBuilder.AddAttribute(14, "Type", "plus");
                buttonBuilder.AddAttribute(15, "Theme", "outline");
                buttonBuilder.CloseComponent();
                buttonBuilder.AddContent(16, " Add");
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildTableColumns(RenderTreeBuilder builder, CertCategoryView context)
    {
        builder.OpenComponent<PropertyColumn<CertCategoryView, string>>(0);
        // The Property expression names the column and its value; the ChildContent overrides the
        // cell so the name is rendered inside an anchor element.
        builder.AddAttribute(1, "Property", (Expression<Func<CertCategoryView, string>>)(c => c.CategoryName));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cellBuilder =>
        {
            cellBuilder.OpenElement(3, "a");
            cellBuilder.AddContent(4, context.CategoryName);
            cellBuilder.CloseElement();
        }));
        builder.CloseComponent();

        // Status and OrderNo use the default cell display of their property values.
        builder.OpenComponent<PropertyColumn<CertCategoryView, CategoryStatusEnum>>(5);
        builder.AddAttribute(6, "Property", (Expression<Func<CertCategoryView, CategoryStatusEnum>>)(c => c.Status));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<CertCategoryView, int>>(7);
        builder.AddAttribute(8, "Property", (Expression<Func<CertCategoryView, int>>)(c => c.OrderNo));
        builder.CloseComponent();

        builder.OpenComponent<ActionColumn>(9);
        builder.AddAttribute(10, "Title", "Action");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(actionBuilder =>
        {
            actionBuilder.OpenComponent<Space>(12);
            // The explicit OneOf cast is needed because attributes are passed as object and
            // assigned by type; a bare string would not match the Size parameter's OneOf type.
            actionBuilder.AddAttribute(13, "Size", (OneOf<string, (string, string)>)"middle");
            actionBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(spaceBuilder =>
            {
                spaceBuilder.OpenComponent<SpaceItem>(15);
                spaceBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(editBuilder =>
                {
                    editBuilder.OpenComponent<Button>(17);
                    editBuilder.AddAttribute(18, "Type", "primary");
                    // The lambda captures this row's Id, so each Edit button loads its own
                    // category.
                    editBuilder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context.Id)));
                    editBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(21, "Edit")));
                    editBuilder.CloseComponent();
                }));
                spaceBuilder.CloseComponent();

                spaceBuilder.OpenComponent<SpaceItem>(22);
                spaceBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(deleteBuilder =>
                {
                    deleteBuilder.OpenComponent<Popconfirm>(24);
                    deleteBuilder.AddAttribute(25, "Title", "Sure to delete?");
                    // Delete runs from OnConfirm only, so the Danger button merely opens the
                    // confirmation.
                    deleteBuilder.AddAttribute(26, "OnConfirm", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                    deleteBuilder.AddAttribute(27, "OkText", "Yes");
                    deleteBuilder.AddAttribute(28, "CancelText", "No");
                    deleteBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(confirmBuilder =>
                    {
                        confirmBuilder.OpenComponent<Button>(30);
                        confirmBuilder.AddAttribute(31, "Danger", true);
                        confirmBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(33, "Delete")));
                        confirmBuilder.CloseComponent();
                    }));
                    deleteBuilder.CloseComponent();
                }));
                spaceBuilder.CloseComponent();
            }));
            actionBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared builder for the edit and add modals. The caller passes the visibility flag, OK and
    /// cancel handlers, the DTO the form edits, the finish handler and a setter that stores the
    /// rendered form so the OK handler can call Submit and Validate on it.
    /// </summary>
    private void BuildFormModal(RenderTreeBuilder builder, string title, bool visible, Func<Task> onOk, Action onCancel,
        CertCategoryDto model, Func<Task> onFinish, Action<AntDesign.Form<CertCategoryDto>> captureForm)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddAttribute(1, "Title", title);
        builder.AddAttribute(2, "Visible", visible);
        builder.AddAttribute(3, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, onOk));
        builder.AddAttribute(4, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, onCancel));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<AntDesign.Form<CertCategoryDto>>(6);
            modalBuilder.AddAttribute(7, "Loading", _loading);
            modalBuilder.AddAttribute(8, "Model", model);
            // Label and wrapper spans of 8 and 16 add up to the 24-column grid, so labels take a
            // third of the row.
            modalBuilder.AddAttribute(9, "LabelColSpan", (OneOf<string, int>)8);
            modalBuilder.AddAttribute(10, "WrapperColSpan", (OneOf<string, int>)16);
            modalBuilder.AddAttribute(11, "OnFinish", EventCallback.Factory.Create<EditContext>(this, onFinish));
            modalBuilder.AddAttribute(12, "OnFinishFailed", EventCallback.Factory.Create<EditContext>(this, OnFinishFailed));
            // The form passes its Model back as context, so the inputs built below write straight
            // into the DTO that was passed in, either _editModel or _addModel.
            modalBuilder.AddAttribute(13, "ChildContent", (RenderFragment<CertCategoryDto>)(context => formBuilder => BuildFormItems(formBuilder, context)));
            // Runs when the form component is rendered and stores that instance through
            // captureForm, replacing the initial new() value of _editForm or _form.
            modalBuilder.AddComponentReferenceCapture(14, component => captureForm((AntDesign.Form<CertCategoryDto>)component));
            modalBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each input gets Value, ValueChanged and ValueExpression, the expanded form of a two-way
    /// binding. ValueExpression tells the form's EditContext which model field the input belongs
    /// to, which validation relies on.
    /// </summary>
    private void BuildFormItems(RenderTreeBuilder builder, CertCategoryDto context)
    {
        builder.OpenComponent<FormItem>(0);
        builder.AddAttribute(1, "Label", "CategoryName");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(nameBuilder =>
        {
            nameBuilder.OpenComponent<Input<string>>(3);
            nameBuilder.AddAttribute(4, "Placeholder", "name");
            nameBuilder.AddAttribute(5, "Value", context.CategoryName);
            nameBuilder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.CategoryName = value));
            nameBuilder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => context.CategoryName));
            nameBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormItem>(8);
        builder.AddAttribute(9, "Label", "Status");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(statusBuilder =>
        {
            statusBuilder.OpenComponent<EnumRadioGroup<CategoryStatusEnum>>(11);
            statusBuilder.AddAttribute(12, "Value", context.Status);
            statusBuilder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<CategoryStatusEnum>(this, value => context.Status = value));
            statusBuilder.AddAttribute(14, "ValueExpression", (Expression<Func<CategoryStatusEnum>>)(() => context.Status));
            statusBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormItem>(15);
        builder.AddAttribute(16, "Label", "OrderNo");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(orderBuilder =>
        {
            // Bound as Input<int>, so OrderNo is edited as a number and written back as an int
            // through ValueChanged.
            orderBuilder.OpenComponent<Input<int>>(18);
            orderBuilder.AddAttribute(19, "Value", context.OrderNo);
            orderBuilder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<int>(this, value => context.OrderNo = value));
            orderBuilder.AddAttribute(21, "ValueExpression", (Expression<Func<int>>)(() => context.OrderNo));
            orderBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion Layout
}
