// Stand-in for the RalriTec (TordaVex) server: the web pages the app's WebView opens (start page, menu pages, settings, log-out, downloads).
using System.Net;
using System.Text;

namespace TordaVexServer;

/// <summary>
/// Serves the pages the app opens once signed in: Start accepts a token only with its own username,
/// stores it in the HttpOnly cookie and redirects to the requested menu item, else item 19, else
/// the first, else Settings. Every other user page and download finds the user through that cookie
/// and answers 401 without it, and LogOff deletes it. Pages end with the links from Navigation; a
/// download sends a document whose Username is null or the user's, from Base64 if set, else from
/// Text as UTF-8, and /Home/Download redirects when its id is an absolute URL on this host.
/// </summary>
public static class Web
{
    public const string Cookie = "TordaVexAuth";
    public const string Start = "/Mobile/AuthenticatedStart";
    public const string Settings = "/Settings";
    public const string LogOff = "/Account/LogOff";
    public const string ScanQrCode = "/Mobile/Native/ScanQrCode";
    public const string MyQuickPass = "/Mobile/Native/MyQuickPass";
    public const string Download = "/Download";
    public const string CommentDownload = "/CommentDownloads";
    public const string HomeDownload = "/Home/Download";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet(Start, (string? username, string? token, int? menuId, HttpContext context) =>
        {
            lock (store.Gate)
            {
                if (store.UserOfToken(token) is not { } user || !user.Username.Equals(username?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return Html("Session expired", $"<p>Your session is not valid. <a href=\"{LogOff}?userInitiated=false\">Log in again</a></p>", 401);
                context.Response.Cookies.Append(Cookie, token!, new CookieOptions { HttpOnly = true, Path = "/", SameSite = SameSiteMode.Lax });
                var menu = store.MenuOf(user).ToList();
                var item = menu.FirstOrDefault(m => m.MenuId == menuId) ?? menu.FirstOrDefault(m => m.MenuId == 19) ?? menu.FirstOrDefault();
                return Results.Redirect(Api.BaseUrl(context.Request) + (item?.Url ?? Settings));
            }
        });

        app.MapGet(Settings, (HttpContext context) =>
        {
            lock (store.Gate)
            {
                if (SignedInUser(store, context) is not { } user) return NotSignedIn();
                return UserPage(store, context.Request, user, "Settings", "");
            }
        });

        app.MapGet(LogOff, (bool? userInitiated, HttpContext context) =>
        {
            context.Response.Cookies.Delete(Cookie);
            return Html("Logged out", userInitiated == true ? "<p>You have logged out.</p>" : "<p>Your session has ended.</p>");
        });

        app.MapGet(ScanQrCode, () => Html("Scan QR code", "<p>The app opens its QR code scanner here.</p><p><a href=\"javascript:NativeGoBack()\">Back</a></p>"));
        app.MapGet(MyQuickPass, () => Html("MyQuickPass", "<p>The app opens its MyQuickPass page here.</p><p><a href=\"javascript:NativeGoBack()\">Back</a></p>"));

        app.MapGet(Download + "/{id}", (string id, HttpContext context) => DocumentFile(store, context, id));
        app.MapGet(Download, (string? id, HttpContext context) => DocumentFile(store, context, id));
        app.MapGet(CommentDownload + "/{id}", (string id, HttpContext context) => DocumentFile(store, context, id));
        app.MapGet(HomeDownload, (string? id, HttpContext context) =>
            Uri.TryCreate(id, UriKind.Absolute, out var uri) && uri.Authority == context.Request.Host.Value ? Results.Redirect(id!) : DocumentFile(store, context, id));

        // A menu item's page: its caption and the links every page offers.
        app.MapGet("/{**path}", (string? path, HttpContext context) =>
        {
            lock (store.Gate)
            {
                if (SignedInUser(store, context) is not { } user) return NotSignedIn();
                var menu = store.MenuOf(user).ToList();
                if (string.IsNullOrEmpty(path) && menu.Count > 0) return Results.Redirect(menu[0].Url);
                var item = menu.FirstOrDefault(m => m.Url.Trim('/').Equals(path?.Trim('/'), StringComparison.OrdinalIgnoreCase));
                if (item == null) return UserPage(store, context.Request, user, "Page not found", "", 404);
                return UserPage(store, context.Request, user, item.Caption, "");
            }
        });
    }

    static User? SignedInUser(Store store, HttpContext context) => store.UserOfToken(context.Request.Cookies[Cookie]);

    static IResult NotSignedIn() =>
        Html("Not signed in", $"<p>Please sign in through the app. <a href=\"{LogOff}?userInitiated=false\">Log in</a></p>", 401);

    static IResult UserPage(Store store, HttpRequest request, User user, string title, string body, int status = 200) =>
        Html(title, body + Navigation(store, request, user), status);

    static bool Owns(User user, Document document) =>
        document.Username == null || document.Username.Equals(user.Username, StringComparison.OrdinalIgnoreCase);

    static IResult DocumentFile(Store store, HttpContext context, string? id)
    {
        lock (store.Gate)
        {
            if (SignedInUser(store, context) is not { } user) return Results.Unauthorized();
            var document = store.Data.Documents.FirstOrDefault(d => d.Id.ToString() == id && Owns(user, d));
            if (document == null) return Results.NotFound();
            var bytes = document.Base64 != null ? Convert.FromBase64String(document.Base64) : Encoding.UTF8.GetBytes(document.Text ?? "");
            return Results.File(bytes, document.ContentType, document.FileName);
        }
    }

    // The links the app follows: the menu items, the user's downloads in each form, the native pages, settings and log-out.
    static string Navigation(Store store, HttpRequest request, User user)
    {
        var links = store.MenuOf(user).Select(m => Link(m.Url, m.Caption)).ToList();
        foreach (var document in store.Data.Documents.Where(d => Owns(user, d)))
        {
            links.Add(Link(document.Comment ? $"{CommentDownload}/{document.Id}" : $"{Download}/{document.Id}", document.FileName));
            links.Add(Link($"{Download}?id={document.Id}", $"{document.FileName} (query)"));
            links.Add(Link($"{HomeDownload}?id={Uri.EscapeDataString($"{Api.BaseUrl(request)}{Download}/{document.Id}")}", $"Open {document.FileName}"));
        }
        links.Add(Link(ScanQrCode, "Scan QR code"));
        links.Add(Link(MyQuickPass, "MyQuickPass"));
        links.Add(Link(Settings, "Settings"));
        links.Add(Link($"{LogOff}?userInitiated=true", "Log out"));
        return "<nav><ul>" + string.Concat(links.Select(link => $"<li>{link}</li>")) + "</ul></nav>";
    }

    static string Link(string href, string text) => $"<a href=\"{Encode(href)}\">{Encode(text)}</a>";
    static string Encode(string? text) => WebUtility.HtmlEncode(text ?? "");

    static IResult Html(string title, string body, int status = 200) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{Encode(title)}</title>"
        + $"<script>function NativeGoBack(){{history.back()}}</script></head><body><h1>{Encode(title)}</h1>{body}</body></html>",
        "text/html; charset=utf-8", statusCode: status);
}
