/*
 * The replies of the web API. ResponseView carries a typed payload under lower-case names;
 * JsonView carries its payload as raw JSON, which the pages turn back into text with ToString(),
 * and a total count for lists. The views are what the API tells of a signed-in user, a category,
 * a certificate and a user.
 */
using System.Text.Json.Serialization;

namespace NET6.Domain.ViewModels
{
    public class ResponseView<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
    }

    public class JsonView
    {
        [JsonPropertyName("code")]
        public int Code { get; set; }
        [JsonPropertyName("msg")]
        public string Msg { get; set; }
        [JsonPropertyName("data")]
        public object Data { get; set; }
        [JsonPropertyName("count")]
        public int? Count { get; set; }
    }

    public class LoginView
    {
        public string Id { get; set; }
        public string Nickname { get; set; }
        public string Avatar { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// The local time the access token runs out, as text that DateTime.Parse reads.
        /// </summary>
        public string Expires { get; set; }
    }

    public class CertCategoryView : NET6.Domain.Dtos.CertCategoryDto
    {
        public string Id { get; set; }
    }

    public class CertView : NET6.Domain.Dtos.CertDto
    {
        public string Id { get; set; }
    }

    public class UserView
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Nickname { get; set; }
        public bool IsAdmin { get; set; }
        public bool Locked { get; set; }
    }
}
