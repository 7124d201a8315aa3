/*
 * Drives an admin page that lists system users in a table, adds users through a modal form and
 * deletes them after a confirmation. On first render, OnInitializedAsync loads the user list
 * through ISystemUserService, then reads the stored login from browser local storage and fetches
 * that user's full record. GetUsers is the single path that refills UserViews; add and delete both
 * call it after a successful response so the table reflects the server. BuildRenderTree builds the
 * whole UI by hand, binding the Add button, the modal's Visible flag and the form to the shared
 * fields model and _addVisible.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.Infrastructure.Tools;
using NET6.UI.Services.SystemUser;
using OneOf;
using System.Linq.Expressions;
using System.Text.Json;

namespace NET6.UI.Pages.SysUser.UserList
{
    [Route("/admin/sysuser/user-list")]
    public class UserList : ComponentBase
    {
        [Inject] public Blazored.LocalStorage.ILocalStorageService _LocalStorageService { get; set; }
        [Inject] public HttpClient _HttpClient { get; set; }
        [Inject] public ISystemUserService _SystemUserService { get; set; }
        [Inject] public MessageService _Message { get; set; }
        /// <summary>
        /// Rows bound to the table; null until the first GetUsers call completes, and replaced as a
        /// whole array on each reload.
        /// </summary>
        public UserView[] UserViews { get; set; }
        /// <summary>
        /// Object the Add User form edits; replaced with a fresh instance after a successful add so
        /// the next form opens empty.
        /// </summary>
        private UserDto model = new();
        /// <summary>
        /// Overwritten by the component reference captured when the modal's form renders.
        /// </summary>
        private Form<UserDto> _form = new Form<UserDto>();
        /// <summary>
        /// Read by the modal's Visible attribute on every render; the handlers only flip this flag,
        /// and the re-render that follows an EventCallback shows or hides the modal.
        /// </summary>
        private bool _addVisible;
        private bool _loading;
        /// <summary>
        /// Paging and filter arguments for GetUserList; nothing in this class changes them, so
        /// every load asks for page 1 of 15 rows with an empty keyword.
        /// </summary>
        private int _page = 1;
        private int _size = 15;
        private string _keyword = string.Empty;
        /// <summary>
        /// Login record read from local storage under "loginUser"; it is null afterwards if nothing
        /// is stored.
        /// </summary>
        private LoginView _currentUser = new LoginView();
        private UserView _loginUser = new UserView();
        private void ShowModal()
        {
            _addVisible = true;
        }
        /// <summary>
        /// The list is fetched before the login lookup, so the table fills even when no login is
        /// stored and the method returns early.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetUsers();
            _currentUser = await _LocalStorageService.GetItemAsync<NET6.Domain.ViewModels.LoginView>("loginUser");
            if (_currentUser == null)
            {
                // Leaves _loginUser as the empty UserView created by its initializer.
                return;
            }
            JsonView userResult = await _SystemUserService.GetUserById(_currentUser.Id);
            // Data is turned into its string form and parsed as a UserView, matching JSON property
            // names regardless of case.
            _loginUser = JsonSerializer.Deserialize<NET6.Domain.ViewModels.UserView>(userResult.Data.ToString(), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
        }

        /// <summary>
        /// Fetches one page of users, parses the response's Data as a UserView array with
        /// case-insensitive names and DatetimeJsonConverter registered, then asks for a re-render.
        /// </summary>
        private async Task GetUsers()
        {
            JsonView jsonView = await _SystemUserService.GetUserList(_page, _size, _keyword);
            UserViews = JsonSerializer.Deserialize<NET6.Domain.ViewModels.UserView[]>(jsonView.Data.ToString(), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new DatetimeJsonConverter() }
            });
            // InvokeAsync runs StateHasChanged on the renderer's synchronization context, so the
            // refresh is valid even when this method resumes on another thread after the await.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Runs when the modal's OK button is pressed: fills in a default password, sends the user,
        /// reports the outcome and closes the modal whether or not the add succeeded.
        /// </summary>
        private async Task AddHandleOk()
        {
            // A null, empty or whitespace-only password counts as missing; for example "  " trims
            // to "" and is replaced. The replacement matches the form's placeholder text.
            if (string.IsNullOrEmpty(model.Password?.Trim()))
            {
                model.Password = "123456";
            }
            var result = await _SystemUserService.AddUser(model);
            // Only a Code of exactly 200 is treated as success; any other code shows the generic
            // failure message.
            if (result.Code == 200)
            {
                await _Message.Info("Add user success.");
                // The reset happens before the reload, so the re-render binds the form to the new
                // empty object.
                model = new UserDto();
                await GetUsers();
            }
            else
            {
                await _Message.Error("Add user fail.");
            }
            // Closing happens after the awaited calls, so the modal stays open until the add and
            // any reload have finished.
            _addVisible = false;
        }

        private void AddHandleCancel()
        {
            _addVisible = false;
        }

        private void OnFinish()
        {

        }

        private void OnFinishFailed()
        {

        }

        /// <summary>
        /// Deletes the user with the given Id and reloads the list on success; on failure it shows
        /// the server's Msg, or a fixed text when Msg is null.
        /// </summary>
        private async Task Delete(string contextId)
        {
            var result = await _SystemUserService.DelUser(contextId);
            if (result.Code == 200)
            {
                await _Message.Success("Delete user success.");
                await GetUsers();
            }
            else
            {
                await _Message.Error(result.Msg ?? "delete user fail.");
            }

        }

        /// <summary>
        /// Builds the page as four siblings in order: a PageContainer holding the breadcrumb and an
        /// Add button card, the user table, a UseAuth component and the Add User modal. Each
        /// sequence number is a fixed constant that Blazor uses to match frames between renders, so
        /// numbers must stay unique and stable within each builder when elements are added or
        /// removed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.ProLayout.PageContainer>(0);
            builder.AddAttribute(1, "Title", "User List");
            // Breadcrumb is passed as a RenderFragment attribute, so PageContainer decides where
            // it is rendered.
            builder.AddAttribute(2, "Breadcrumb", (RenderFragment)(breadcrumbBuilder =>
            {
                breadcrumbBuilder.OpenComponent<Breadcrumb>(4);
                breadcrumbBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    itemsBuilder.OpenComponent<BreadcrumbItem>(7);
                    itemsBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(9, "Home")));
                    itemsBuilder.CloseComponent();
                    itemsBuilder.OpenComponent<BreadcrumbItem>(11);
                    itemsBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(13, "User")));
                    itemsBuilder.CloseComponent();
                    itemsBuilder.OpenComponent<BreadcrumbItem>(15);
                    itemsBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(17, "User List ")));
                    itemsBuilder.CloseComponent();
                }));
                breadcrumbBuilder.CloseComponent();
            }));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenElement(22, "div");
                containerBuilder.AddAttribute(23, "class", "standardList");
                containerBuilder.OpenComponent<Card>(25);
                containerBuilder.AddAttribute(26, "Class", "listCard");
                containerBuilder.AddAttribute(27, "Title", "User List");
                containerBuilder.AddAttribute(28, "Style", "margin-top: 24px;");
                containerBuilder.AddAttribute(29, "BodyStyle", "padding: 0 32px 40px 32px");
                containerBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<Button>(32);
                    cardBuilder.AddAttribute(33, "Type", "dashed");
                    cardBuilder.AddAttribute(34, "Style", "width: 100%; margin-bottom: 8px;");
                    // The callback is created with this component as receiver, so after ShowModal
                    // sets the flag the component re-renders and the modal opens.
                    cardBuilder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowModal));
                    cardBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.OpenComponent<Icon>(38);
                        buttonBuilder.AddAttribute(39, "Type", "plus");
                        buttonBuilder.AddAttribute(40, "Theme", "outline");
                        buttonBuilder.CloseComponent();
                        // The markup keeps the line breaks and indentation around the word Add.
                        buttonBuilder.AddMarkupContent(41, "\r\n                        Add\r\n                    ");
                    }));
                    cardBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
                containerBuilder.CloseElement();
            }));
            // The PageContainer closes here, so the table, UseAuth and modal below are rendered
            // after it, not inside its content.
            builder.CloseComponent();

            builder.OpenComponent<Table<UserView>>(46);
            // UserViews is null until the first load completes; the table gets whatever value the
            // field holds at render time.
            builder.AddAttribute(47, "DataSource", UserViews);
            // The row template receives each UserView as context; every cell lambda below reads
            // and writes that row object.
            builder.AddAttribute(48, "ChildContent", (RenderFragment<UserView>)(context => tableBuilder =>
            {
                tableBuilder.OpenComponent<PropertyColumn<UserView, string>>(50);
                // Property gives the column its field; the ChildContent below replaces the default
                // cell with a link element showing the same name.
                tableBuilder.AddAttribute(51, "Property", (Expression<Func<UserView, string>>)(c => c.UserName));
                tableBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    cellBuilder.OpenElement(54, "a");
                    cellBuilder.AddContent(55, context.UserName);
                    cellBuilder.CloseElement();
                }));
                tableBuilder.CloseComponent();

                tableBuilder.OpenComponent<PropertyColumn<UserView, string>>(58);
                tableBuilder.AddAttribute(59, "Property", (Expression<Func<UserView, string>>)(c => c.Nickname));
                tableBuilder.CloseComponent();

                tableBuilder.OpenComponent<PropertyColumn<UserView, bool>>(61);
                tableBuilder.AddAttribute(62, "Property", (Expression<Func<UserView, bool>>)(c => c.IsAdmin));
                tableBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    cellBuilder.OpenComponent<Switch>(65);
                    cellBuilder.AddAttribute(66, "Value", context.IsAdmin);
                    // Value, ValueChanged and ValueExpression together form a two-way binding:
                    // toggling writes the new value into this row's UserView object, and
                    // ValueExpression identifies the bound field.
                    cellBuilder.AddAttribute(67, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.IsAdmin = value));
                    cellBuilder.AddAttribute(68, "ValueExpression", (Expression<Func<bool>>)(() => context.IsAdmin));
                    cellBuilder.CloseComponent();
                }));
                tableBuilder.CloseComponent();

                tableBuilder.OpenComponent<PropertyColumn<UserView, bool>>(71);
                tableBuilder.AddAttribute(72, "Property", (Expression<Func<UserView, bool>>)(c => c.Locked));
                tableBuilder.AddAttribute(73, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    cellBuilder.OpenComponent<Switch>(75);
                    cellBuilder.AddAttribute(76, "Value", context.Locked);
                    // Same binding pattern as the admin switch, applied to the row's Locked flag.
                    cellBuilder.AddAttribute(77, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.Locked = value));
                    cellBuilder.AddAttribute(78, "ValueExpression", (Expression<Func<bool>>)(() => context.Locked));
                    cellBuilder.CloseComponent();
                }));
                tableBuilder.CloseComponent();

                tableBuilder.OpenComponent<ActionColumn>(81);
                tableBuilder.AddAttribute(82, "Title", "Action");
                tableBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(actionBuilder =>
                {
                    actionBuilder.OpenComponent<Space>(85);
                    // Attribute values are passed as object, so the string is cast to the exact
                    // OneOf parameter type that Space declares.
                    actionBuilder.AddAttribute(86, "Size", (OneOf<string, (string, string)>)"middle");
                    actionBuilder.AddAttribute(87, "ChildContent", (RenderFragment)(spaceBuilder =>
                    {
                        spaceBuilder.OpenComponent<SpaceItem>(89);
                        spaceBuilder.AddAttribute(90, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenComponent<Popconfirm>(92);
                            itemBuilder.AddAttribute(93, "Title", "Sure to delete?");
                            // The lambda captures this row's context, so confirming deletes the Id
                            // of the row the button sits in; pressing No does not call Delete.
                            itemBuilder.AddAttribute(94, "OnConfirm", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                            itemBuilder.AddAttribute(95, "OkText", "Yes");
                            itemBuilder.AddAttribute(96, "CancelText", "No");
                            itemBuilder.AddAttribute(97, "ChildContent", (RenderFragment)(confirmBuilder =>
                            {
                                confirmBuilder.OpenComponent<Button>(99);
                                confirmBuilder.AddAttribute(100, "Danger", true);
                                confirmBuilder.AddAttribute(101, "ChildContent", (RenderFragment)(deleteBuilder => deleteBuilder.AddContent(102, "Delete")));
                                confirmBuilder.CloseComponent();
                            }));
                            itemBuilder.CloseComponent();
                        }));
                        spaceBuilder.CloseComponent();
                    }));
                    actionBuilder.CloseComponent();
                }));
                tableBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<UseAuth>(109);
            builder.CloseComponent();

            builder.OpenComponent<Modal>(111);
            builder.AddAttribute(112, "Title", "Add User");
            // Visible reflects _addVisible as of this render; ShowModal, AddHandleOk and
            // AddHandleCancel change it and the callback-driven re-render applies it.
            builder.AddAttribute(113, "Visible", _addVisible);
            // AddHandleOk is async; the modal closes only when the flag is cleared at its end.
            builder.AddAttribute(114, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, AddHandleOk));
            builder.AddAttribute(115, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, AddHandleCancel));
            builder.AddAttribute(116, "ChildContent", (RenderFragment)(modalBuilder =>
            {
                modalBuilder.OpenComponent<Form<UserDto>>(118);
                modalBuilder.AddAttribute(119, "Loading", _loading);
                // The form is bound to the current model instance, and the form's context is that
                // same object, so the inputs below edit model directly.
                modalBuilder.AddAttribute(120, "Model", model);
                // Layout spans are cast to OneOf<string, int> so the boxed attribute value matches
                // the parameter type; 8 plus 16 fills a 24-column row.
                modalBuilder.AddAttribute(121, "LabelColSpan", (OneOf<string, int>)8);
                modalBuilder.AddAttribute(122, "WrapperColSpan", (OneOf<string, int>)16);
                modalBuilder.AddAttribute(123, "OnFinish", EventCallback.Factory.Create<EditContext>(this, OnFinish));
                modalBuilder.AddAttribute(124, "OnFinishFailed", EventCallback.Factory.Create<EditContext>(this, OnFinishFailed));
                modalBuilder.AddAttribute(125, "ChildContent", (RenderFragment<UserDto>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<FormItem>(127);
                    formBuilder.AddAttribute(128, "Label", "UserName");
                    formBuilder.AddAttribute(129, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<Input<string>>(131);
                        itemBuilder.AddAttribute(132, "Value", context.UserName);
                        itemBuilder.AddAttribute(133, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.UserName = value));
                        itemBuilder.AddAttribute(134, "ValueExpression", (Expression<Func<string>>)(() => context.UserName));
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FormItem>(137);
                    formBuilder.AddAttribute(138, "Label", "NickName");
                    formBuilder.AddAttribute(139, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<Input<string>>(141);
                        itemBuilder.AddAttribute(142, "Value", context.Nickname);
                        itemBuilder.AddAttribute(143, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Nickname = value));
                        itemBuilder.AddAttribute(144, "ValueExpression", (Expression<Func<string>>)(() => context.Nickname));
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FormItem>(147);
                    formBuilder.AddAttribute(148, "Label", "Password");
                    formBuilder.AddAttribute(149, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<InputPassword>(151);
                        // An empty password is allowed here because AddHandleOk substitutes the
                        // default shown in the placeholder.
                        itemBuilder.AddAttribute(152, "Placeholder", "default:123456");
                        itemBuilder.AddAttribute(153, "Value", context.Password);
                        itemBuilder.AddAttribute(154, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Password = value));
                        itemBuilder.AddAttribute(155, "ValueExpression", (Expression<Func<string>>)(() => context.Password));
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FormItem>(158);
                    formBuilder.AddAttribute(159, "Label", "IsAdminUser");
                    formBuilder.AddAttribute(161, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<Switch>(163);
                        itemBuilder.AddAttribute(164, "Value", context.IsAdmin);
                        itemBuilder.AddAttribute(165, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.IsAdmin = value));
                        itemBuilder.AddAttribute(166, "ValueExpression", (Expression<Func<bool>>)(() => context.IsAdmin));
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<FormItem>(169);
                    formBuilder.AddAttribute(170, "Label", "IsLocked");
                    formBuilder.AddAttribute(171, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<Switch>(173);
                        itemBuilder.AddAttribute(174, "Value", context.Locked);
                        itemBuilder.AddAttribute(175, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.Locked = value));
                        itemBuilder.AddAttribute(176, "ValueExpression", (Expression<Func<bool>>)(() => context.Locked));
                        itemBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();
                }));
                // Reference capture must come after all attributes of the form and before it
                // closes; the instance is stored in _form once the form has rendered.
                modalBuilder.AddComponentReferenceCapture(179, reference => _form = (Form<UserDto>)reference);
                modalBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
