/*
 * The service contracts that Program registers and the pages inject. Chart, project and profile
 * services are registered but nothing calls them yet, so their contracts are empty.
 */
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Models;

namespace NET6.UI.Services
{
    public interface IAccountService
    {
        Task LoginAsync(LoginParamsType model);
        Task<string> GetCaptchaAsync(string mobile);
    }

    public interface IUserService
    {
        Task<CurrentUser> GetCurrentUserAsync();
    }

    public interface IChartService
    {
    }

    public class ChartService : IChartService
    {
    }

    public interface IProjectService
    {
    }

    public class ProjectService : IProjectService
    {
    }

    public interface IProfileService
    {
    }

    public class ProfileService : IProfileService
    {
    }
}

namespace NET6.UI.Services.Auth
{
    /// <summary>
    /// Login returns the typed ResponseView&lt;LoginView&gt;, whose tokens and Expires text are
    /// what a caller keeps; RefreshToken reports only success as a bool, so the implementation, not
    /// its caller, has to keep any new tokens.
    /// </summary>
    public interface IAuthService
    {
        Task<ResponseView<LoginView>> Login(LoginDto request);
        Task<bool> IsUserAuthenticated();
        Task<bool> RefreshToken();
    }
}

namespace NET6.UI.Services.CategoryService
{
    /// <summary>
    /// Only the list call is typed; the single-item and change calls give JsonView, whose Data is
    /// raw JSON that callers turn back into text with ToString() and read themselves.
    /// </summary>
    public interface ICategoryService
    {
        Task<ResponseView<List<CertCategoryView>>> GetCertCategorys();
        Task<JsonView> AddCertCategory(CertCategoryDto categoryDto);
        Task<JsonView> DelCertCategory(string Id);
        Task<JsonView> GetCertCategory(string Id);
        Task<JsonView> UpdateCertCategory(string Id, CertCategoryDto categoryDto);
    }
}

namespace NET6.UI.Services.CertService
{
    public interface ICertService
    {
        Task<JsonView> AddCert(CertDto inputDto);
        /// <summary>
        /// page and size pick one slice of the matches and keyword narrows them; the total for a
        /// pager comes in JsonView.Count, not in the slice's length.
        /// </summary>
        Task<JsonView> GetCertList(int page, int size, string keyword);
        Task<JsonView> GetCertById(string id);
        Task<JsonView> UpdateCert(string id, CertDto input);
        Task<JsonView> DelCert(string id);
        Task<JsonView> SearchCert(SearchDto input);
        Task<JsonView> QueryCert(QueryDto input);
    }
}

namespace NET6.UI.Services.SystemUser
{
    public interface ISystemUserService
    {
        Task<JsonView> AddUser(UserDto input);
        Task<JsonView> GetUserList(int page, int size, string keyword);
        Task<JsonView> GetUserById(string id);
        Task<JsonView> DelUser(string id);
        /// <summary>
        /// The user is picked by id, apart from the DTO, which carries the old password along with
        /// the new one and its confirmation.
        /// </summary>
        Task<JsonView> ChangePassword(string id, ChangePasswordDto model);
    }
}
