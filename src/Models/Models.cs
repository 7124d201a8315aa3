/*
 * The models of the app's own forms and files: the sign-in form, the current user read from
 * data/current_user.json, a line of the security settings list and the category form.
 */
namespace NET6.UI.Models
{
    public class LoginParamsType
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Mobile { get; set; }
        public string LoginType { get; set; }
    }

    public class CurrentUser
    {
    }

    public class UserLiteItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class CertCategoryFormModel
    {
    }
}
