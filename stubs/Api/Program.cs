/*
 * Stand-in for the certificate system's web API, which can't be had here: a minimal ASP.NET Core
 * app on http://localhost:5100 that keeps its data in memory for the life of the process. It
 * signs users in with signed bearer tokens, keeps certificate categories, certificates and users,
 * lists certificates and users by keyword, searches and queries certificates, and saves and
 * serves uploaded scans. Every endpoint but sign-in, refresh and the public certificate search
 * needs a valid, unexpired bearer token.
 * Requests are handled one at a time, so the in-memory lists need no locks.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;
using NET6.Api;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.Infrastructure.Tools;

// Each request to a path under /api/ other than the three open ones must first pass
// TokenService.ReadBearer, or it gets a 401 JsonView. It then waits on a one-slot semaphore before
// any handler runs. The handlers read and change the singleton Store, and Fill copies each
// property of a request body onto the stored view. A successful sign-in or refresh goes through
// TokenService.Issue, which replaces the user's refresh token, so refresh accepts only the token
// issued last.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.Converters.Add(new DatetimeJsonConverter()));
builder.Services.AddSingleton<Store>();
builder.Services.AddSingleton<TokenService>();
var app = builder.Build();
app.UseCors();

var uploadRoot = Path.Combine(Path.GetTempPath(), "cert-api-upload");
Directory.CreateDirectory(uploadRoot);
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(uploadRoot), RequestPath = "/upload" });

var gate = new SemaphoreSlim(1);
string[] openPaths = { "/api/auth/login", "/api/auth/refresh", "/api/cert/search" };
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value?.TrimEnd('/').ToLowerInvariant() ?? "";
    if (path.StartsWith("/api/") && !openPaths.Contains(path)
        && context.RequestServices.GetRequiredService<TokenService>().ReadBearer(context.Request) == null)
    {
        context.Response.StatusCode = 401;
        await context.Response.WriteAsJsonAsync(new JsonView { Code = 401, Msg = "Sign in first: the bearer token is missing, invalid or expired." });
        return;
    }
    await gate.WaitAsync();
    try { await next(); } finally { gate.Release(); }
});

IResult Reply(int code, string msg, object data = null, int? count = null) =>
    Results.Json(new JsonView { Code = code, Msg = msg, Data = data, Count = count }, statusCode: code);
IResult Ok(object data = null, int? count = null) => Reply(200, "ok", data, count);
IResult LoginReply(LoginView view, string refusal)
{
    var code = view == null ? 401 : 200;
    return Results.Json(new ResponseView<LoginView> { code = code, msg = refusal ?? "ok", data = view }, statusCode: code);
}
static T Fill<T>(T target, object dto)
{
    foreach (var property in dto.GetType().GetProperties())
    {
        property.SetValue(target, property.GetValue(dto));
    }
    return target;
}
static UserView View(User user) => new() { Id = user.Id, UserName = user.UserName, Nickname = user.Nickname, IsAdmin = user.IsAdmin, Locked = user.Locked };

app.MapPost("/api/auth/login", (LoginDto dto, Store store, TokenService tokens) =>
{
    var user = store.Users.FirstOrDefault(u => u.UserName == dto.LoginName);
    if (user == null || user.Password != dto.Password)
    {
        return LoginReply(null, "Wrong user name or password.");
    }
    return user.Locked ? LoginReply(null, "This user is locked.") : LoginReply(tokens.Issue(user), null);
});

app.MapPost("/api/auth/refresh", (RefreshTokenDto dto, Store store, TokenService tokens) =>
{
    var id = tokens.Verify(dto.AccessToken, ignoreExpiry: true);
    var user = store.Users.FirstOrDefault(u => u.Id == id);
    if (user == null || user.Locked || string.IsNullOrEmpty(dto.RefreshToken) || user.RefreshToken != dto.RefreshToken)
    {
        return LoginReply(null, "The refresh token is not the one last issued for this user.");
    }
    return LoginReply(tokens.Issue(user), null);
});

var categories = app.MapGroup("/api/category");
categories.MapGet("/", (Store store) => Results.Json(new ResponseView<List<CertCategoryView>>
{
    code = 200, msg = "ok", data = store.Categories.OrderBy(c => c.OrderNo).ToList()
}));
categories.MapPost("/", (CertCategoryDto dto, Store store) =>
{
    var category = Fill(new CertCategoryView { Id = Guid.NewGuid().ToString("N") }, dto);
    store.Categories.Add(category);
    return Ok(category);
});
categories.MapGet("/{id}", (string id, Store store) =>
    store.Categories.Find(c => c.Id == id) is { } category ? Ok(category) : Reply(404, "No category has this id."));
categories.MapPut("/{id}", (string id, CertCategoryDto dto, Store store) =>
    store.Categories.Find(c => c.Id == id) is { } category ? Ok(Fill(category, dto)) : Reply(404, "No category has this id."));
categories.MapDelete("/{id}", (string id, Store store) =>
    store.Categories.RemoveAll(c => c.Id == id) > 0 ? Ok() : Reply(404, "No category has this id."));

var certs = app.MapGroup("/api/cert");
certs.MapPost("/", (CertDto dto, Store store) =>
{
    var cert = Fill(new CertView { Id = Guid.NewGuid().ToString("N") }, dto);
    store.Certs.Add(cert);
    return Ok(cert);
});
static bool Has(string keyword, params string[] values) => string.IsNullOrEmpty(keyword) || values.Any(v => v?.Contains(keyword) == true);
certs.MapGet("/", (int? page, int? size, string keyword, Store store) =>
{
    var pageSize = Math.Max(size ?? 15, 1);
    var found = store.Certs.Where(c => Has(keyword, c.CertNo, c.OwnerName, c.OwnerId)).ToList();
    return Ok(found.Skip((Math.Max(page ?? 1, 1) - 1) * pageSize).Take(pageSize).ToList(), found.Count);
});
certs.MapGet("/{id}", (string id, Store store) =>
    store.Certs.Find(c => c.Id == id) is { } cert ? Ok(cert) : Reply(404, "No certificate has this id."));
certs.MapPut("/{id}", (string id, CertDto dto, Store store) =>
    store.Certs.Find(c => c.Id == id) is { } cert ? Ok(Fill(cert, dto)) : Reply(404, "No certificate has this id."));
certs.MapDelete("/{id}", (string id, Store store) =>
    store.Certs.RemoveAll(c => c.Id == id) > 0 ? Ok() : Reply(404, "No certificate has this id."));
certs.MapPost("/search", (SearchDto dto, Store store) =>
{
    static bool Matches(string wanted, string value) => string.IsNullOrWhiteSpace(wanted) || wanted.Trim() == value;
    var found = store.Certs.Where(c => c.Searchable && Matches(dto.CertNo, c.CertNo)
        && Matches(dto.OwnerId, c.OwnerId) && Matches(dto.OwnerName, c.OwnerName)).ToList();
    return Ok(found, found.Count);
});
certs.MapPost("/query", (QueryDto dto, Store store) =>
{
    var found = store.Certs.Where(c => (dto.CategoryIds == null || dto.CategoryIds.Length == 0 || dto.CategoryIds.Contains(c.CertCategoryId))
        && (dto.DateTimes == null || dto.DateTimes.Length < 2 || (c.IssueDate >= CommonFun.MonthStart(dto.DateTimes[0]) && c.IssueDate <= CommonFun.MonthEnd(dto.DateTimes[1])))).ToList();
    return Ok(found, found.Count);
});

var users = app.MapGroup("/api/user");
users.MapPost("/", (UserDto dto, Store store) =>
{
    if (string.IsNullOrWhiteSpace(dto.UserName) || store.Users.Any(u => u.UserName == dto.UserName))
    {
        return Reply(400, "This user name is empty or taken.");
    }
    var user = Fill(new User { Id = Guid.NewGuid().ToString("N") }, dto);
    store.Users.Add(user);
    return Ok(View(user));
});
users.MapGet("/", (string keyword, Store store) =>
{
    var found = store.Users.Where(u => Has(keyword, u.UserName, u.Nickname)).Select(View).ToList();
    return Ok(found, found.Count);
});
users.MapGet("/{id}", (string id, Store store) =>
    store.Users.Find(u => u.Id == id) is { } user ? Ok(View(user)) : Reply(404, "No user has this id."));
users.MapDelete("/{id}", (string id, Store store) =>
    store.Users.RemoveAll(u => u.Id == id) > 0 ? Ok() : Reply(404, "No user has this id."));
users.MapPut("/changepassword/{id}", (string id, ChangePasswordDto dto, Store store) =>
{
    var user = store.Users.Find(u => u.Id == id);
    if (user == null)
    {
        return Reply(404, "No user has this id.");
    }
    if (user.Password != dto.OldPassword || string.IsNullOrEmpty(dto.NewPassword) || dto.NewPassword != dto.ConfirmPassword)
    {
        return Reply(400, "The old password is wrong, or the new password is empty or differs from its confirmation.");
    }
    user.Password = dto.NewPassword;
    return Ok();
});

app.MapPost("/api/upload/file", async (HttpRequest request, string path) =>
{
    var file = (await request.ReadFormAsync()).Files["avatar"];
    if (file == null)
    {
        return Reply(400, "No file in the field avatar.");
    }
    var folder = Path.GetFileName(string.IsNullOrEmpty(path) ? "default" : path);
    Directory.CreateDirectory(Path.Combine(uploadRoot, folder));
    var name = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
    await using (var stream = File.Create(Path.Combine(uploadRoot, folder, name)))
    {
        await file.CopyToAsync(stream);
    }
    return Ok(new[] { $"/upload/{folder}/{name}" });
});

app.Run();

namespace NET6.Api
{
    public class User : UserDto
    {
        public string Id { get; set; }
        public string Avatar { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// The in-memory data, with the admin user of the settings seeded.
    /// </summary>
    public class Store
    {
        public List<User> Users { get; } = new();
        public List<CertCategoryView> Categories { get; } = new();
        public List<CertView> Certs { get; } = new();

        public Store(IConfiguration configuration)
        {
            Users.Add(new User
            {
                Id = Guid.NewGuid().ToString("N"),
                UserName = configuration["Auth:AdminUserName"],
                Nickname = "Administrator",
                Password = configuration["Auth:AdminPassword"],
                IsAdmin = true
            });
        }
    }

    /// <summary>
    /// Issues and checks access tokens of three dot-separated base64url parts, as a JWT has: a
    /// header, the claims (id, name, exp) and an HMAC-SHA256 of the first two with the key of the
    /// settings.
    /// </summary>
    public class TokenService
    {
        private readonly byte[] _key;
        private readonly int _minutes;

        public TokenService(IConfiguration configuration)
        {
            _key = Encoding.UTF8.GetBytes(configuration["Auth:SigningKey"]);
            _minutes = int.Parse(configuration["Auth:TokenMinutes"]);
        }

        public LoginView Issue(User user)
        {
            var expires = DateTime.Now.AddMinutes(_minutes);
            var claims = new Dictionary<string, object>
            {
                ["id"] = user.Id, ["name"] = user.UserName, ["exp"] = new DateTimeOffset(expires).ToUnixTimeSeconds()
            };
            var body = Encode(new { alg = "HS256", typ = "JWT" }) + "." + Encode(claims);
            user.RefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            return new LoginView
            {
                Id = user.Id,
                Nickname = user.Nickname,
                Avatar = user.Avatar,
                AccessToken = body + "." + Sign(body),
                RefreshToken = user.RefreshToken,
                Expires = expires.ToString("yyyy-MM-dd HH:mm:ss")
            };
        }

        /// <summary>
        /// The user id of a token signed with this key that has not run out (or has, when
        /// ignoreExpiry is set); null for any other text.
        /// </summary>
        public string Verify(string token, bool ignoreExpiry = false)
        {
            var parts = token?.Split('.');
            if (parts?.Length != 3 || !CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            {
                return null;
            }
            var claims = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(Base64Url.DecodeFromChars(parts[1]));
            var expired = claims["exp"].GetInt64() <= DateTimeOffset.Now.ToUnixTimeSeconds();
            return expired && !ignoreExpiry ? null : claims["id"].GetString();
        }

        public string ReadBearer(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? Verify(header.Substring(7).Trim()) : null;
        }

        private static string Encode(object value) => Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(value));

        private string Sign(string body) => Base64Url.EncodeToString(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(body)));
    }
}
