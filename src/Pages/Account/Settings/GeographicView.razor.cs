using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Services.SystemUser;

namespace NET6.UI.Pages.Account.Settings
{
    public partial class GeographicView
    {
    }
}
