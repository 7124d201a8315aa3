/*
 * The request bodies that the app sends to the web API: sign-in and token refresh, a certificate
 * category, a certificate, the public search, the category and date query, a user and a password
 * change.
 */
namespace NET6.Domain.Dtos
{
    public class LoginDto
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
    }

    public class RefreshTokenDto
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class CertCategoryDto
    {
        public string CategoryName { get; set; }
        public NET6.Domain.Enums.CategoryStatusEnum Status { get; set; }
        public int OrderNo { get; set; }
    }

    public class CertDto
    {
        public string CertNo { get; set; }
        public string CertCategoryId { get; set; }
        public string OwnerName { get; set; }
        public string OwnerId { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public DateTime IssueDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public bool Searchable { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// The JSON array text of the uploaded scan's paths, as the upload endpoint returns it.
        /// </summary>
        public string CertUir { get; set; }
    }

    public class SearchDto
    {
        public string CertNo { get; set; }
        public string OwnerId { get; set; }
        public string OwnerName { get; set; }
    }

    public class QueryDto
    {
        public string[] CategoryIds { get; set; }
        public DateTime[] DateTimes { get; set; }
    }

    public class UserDto
    {
        public string UserName { get; set; }
        public string Nickname { get; set; }
        public string Password { get; set; }
        public bool IsAdmin { get; set; }
        public bool Locked { get; set; }
    }

    public class ChangePasswordDto
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
