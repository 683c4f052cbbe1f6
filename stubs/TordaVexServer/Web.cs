// Stand-in for the RalriTec (TordaVex) server: the web pages the app's WebView opens (start page, menu pages, settings, log-out, downloads).
using System.Net;
using System.Text;

namespace TordaVexServer;

public static class Web
{
    public const string Cookie = "TordaVexAuth";
    public const string Start = "/Mobile/AuthenticatedStart", Settings = "/Settings", LogOff = "/Account/LogOff",
        ScanQrCode = "/Mobile/Native/ScanQrCode", MyQuickPass = "/Mobile/Native/MyQuickPass",
        Download = "/Download", CommentDownload = "/CommentDownloads", HomeDownload = "/Home/Download";

    public static void Map(WebApplication app, Store s)
    {
        app.MapGet(Start, (string? username, string? token, int? menuId, HttpContext c) =>
        {
            lock (s.Gate)
            {
                if (s.UserOfToken(token) is not { } u || !u.Username.Equals(username?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return Html("Session expired", $"<p>Your session is not valid. <a href=\"{LogOff}?userInitiated=false\">Log in again</a></p>", 401);
                c.Response.Cookies.Append(Cookie, token!, new CookieOptions { HttpOnly = true, Path = "/", SameSite = SameSiteMode.Lax });
                var menu = s.MenuOf(u).ToList();
                var item = menu.FirstOrDefault(m => m.MenuId == menuId) ?? menu.FirstOrDefault(m => m.MenuId == 19) ?? menu.FirstOrDefault();
                return Results.Redirect(Api.Base(c.Request) + (item?.Url ?? Settings));
            }
        });

        app.MapGet(Settings, (HttpContext c) => Page(s, c, u =>
            ("Settings", Table([["User name", u.Username], ["Name", u.FullName], ["Email", u.Email],
                ["Device", s.DeviceInfo.TryGetValue(u.Username, out var d) ? d.GetRawText() : "not reported"],
                ["Push registrations", string.Join(", ", s.Registrations.Where(x => x.Username == u.Username).Select(x => $"{x.Platform}: {x.RegisterId}"))]]))));

        app.MapGet(LogOff, (bool? userInitiated, HttpContext c) =>
        {
            c.Response.Cookies.Delete(Cookie);
            return Html("Logged out", userInitiated == true ? "<p>You have logged out.</p>" : "<p>Your session has ended.</p>");
        });

        app.MapGet(ScanQrCode, () => Html("Scan QR code", "<p>The app opens its QR code scanner here.</p><p><a href=\"javascript:NativeGoBack()\">Back</a></p>"));
        app.MapGet(MyQuickPass, () => Html("MyQuickPass", "<p>The app opens its MyQuickPass page here.</p><p><a href=\"javascript:NativeGoBack()\">Back</a></p>"));

        app.MapGet(Download + "/{id}", (string id, HttpContext c) => File(s, c, id));
        app.MapGet(Download, (string? id, HttpContext c) => File(s, c, id));
        app.MapGet(CommentDownload + "/{id}", (string id, HttpContext c) => File(s, c, id));
        app.MapGet(HomeDownload, (string? id, HttpContext c) =>
            Uri.TryCreate(id, UriKind.Absolute, out var uri) && uri.Authority == c.Request.Host.Value ? Results.Redirect(id!) : File(s, c, id));

        app.MapGet("/PasswordReset/Reset", (string? code) =>
        {
            lock (s.Gate)
                return code != null && s.ResetCodes.ContainsKey(code)
                    ? Html("Reset password", $"<form method=\"post\"><input type=\"hidden\" name=\"code\" value=\"{E(code)}\"><input type=\"password\" name=\"password\"><button>Save</button></form>")
                    : Html("Reset password", "<p>This link is not valid any more.</p>", 404);
        });

        app.MapPost("/PasswordReset/Reset", async (HttpRequest r) =>
        {
            var f = r.HasFormContentType ? await r.ReadFormAsync() : null;
            string? code = f?["code"], password = f?["password"];
            lock (s.Gate)
            {
                if (code == null || !s.ResetCodes.TryGetValue(code, out var name) || s.FindUser(name) is not { } u) return Html("Reset password", "<p>This link is not valid any more.</p>", 404);
                if (string.IsNullOrEmpty(password) || password.Length < 6) return Html("Reset password", "<p>The password needs at least 6 characters.</p>", 400);
                u.Password = password;
                s.ResetCodes.Remove(code);
                return Html("Reset password", "<p>Your password has been changed.</p>");
            }
        });

        app.MapGet("/{**path}", (string? path, HttpContext c) => Page(s, c, u =>
        {
            if (string.IsNullOrEmpty(path) && s.MenuOf(u).FirstOrDefault() is { } first) return ("", first.Url);
            var item = s.MenuOf(u).FirstOrDefault(m => m.Url.Trim('/').Equals(path?.Trim('/'), StringComparison.OrdinalIgnoreCase));
            return item == null ? ("Page not found", "") : (item.Caption, MenuPage(s, u, item, c.Request));
        }));
    }

    // A page for the user of the auth cookie; the builder returns (title, body), or ("", url) to redirect.
    static IResult Page(Store s, HttpContext c, Func<User, (string Title, string Body)> build)
    {
        lock (s.Gate)
        {
            if (s.UserOfToken(c.Request.Cookies[Cookie]) is not { } u)
                return Html("Not signed in", $"<p>Please sign in through the app. <a href=\"{LogOff}?userInitiated=false\">Log in</a></p>", 401);
            var (title, body) = build(u);
            if (title == "") return Results.Redirect(body);
            return Html(title, body + Nav(s, u), title == "Page not found" ? 404 : 200);
        }
    }

    static string MenuPage(Store s, User u, MenuItem item, HttpRequest r)
    {
        var html = new StringBuilder();
        if (s.CountersOf(u).TryGetValue(item.MenuId, out var count)) html.Append($"<p class=\"count\">{count} item(s) to review.</p>");
        string Activity(int id) => s.Data.Activities.FirstOrDefault(a => a.ActivityId == id)?.Name ?? "";
        string Place(int? id) => s.Data.Locations.FirstOrDefault(l => l.LocationId == id)?.LocationName ?? "";
        var sheets = s.TimesheetsOf(u).OrderByDescending(t => t.StartDateTime).ToList();
        switch (item.MenuId)
        {
            case 19:
                html.Append("<h2>Documents</h2>").Append(Table(s.Data.Documents.Where(d => Owns(u, d)).Select(d => new[]
                {
                    d.FileName,
                    Link(d.Comment ? $"{CommentDownload}/{d.Id}" : $"{Download}/{d.Id}", "Download"),
                    Link($"{Download}?id={d.Id}", "Download (query)"),
                    Link($"{HomeDownload}?id={Uri.EscapeDataString($"{Api.Base(r)}{Download}/{d.Id}")}", "Open")
                })));
                break;
            case 24:
                html.Append(Table(sheets.Where(t => t.Violations?.Count > 0).SelectMany(t => t.Violations!.Select(v => new[]
                    { $"{t.StartDateTime:g}", v.Name, v.Description, v.ViolationStatus switch { 1 => "Compliant", 2 => "Non-compliant", _ => "Potential" } }))));
                break;
            case 62:
                html.Append(Table(s.EventsOf(u).OrderByDescending(e => e.EnterTime).Select(e => new[]
                    { Place(e.LocationId), Activity(e.AdjustedActivityTypeId ?? e.ActivityTypeId), $"{e.AdjustedEnterTime ?? e.EnterTime:g}", $"{e.AdjustedExitTime ?? e.ExitTime:g}" })));
                break;
            case 25:
                html.Append(Table(s.CheckIns.Where(x => x.Username == u.Username).Select(x => new[]
                    { s.Data.QrCodes.FirstOrDefault(q => q.Code == x.Code)?.Title ?? x.Code, $"{x.At:g}" })));
                break;
            case 665 or 666:
                html.Append(Table(sheets.Select(t => new[]
                    { $"{t.StartDateTime:g}", $"{(t.EndDateTime - t.StartDateTime).TotalHours:0.#} h", Activity(t.ActivityId), t.IsMyQuickPass ? Place(t.LocationId) : "" })));
                break;
        }
        return html.ToString();
    }

    static bool Owns(User u, Document d) => d.Username == null || d.Username.Equals(u.Username, StringComparison.OrdinalIgnoreCase);

    static IResult File(Store s, HttpContext c, string? id)
    {
        lock (s.Gate)
        {
            if (s.UserOfToken(c.Request.Cookies[Cookie]) is not { } u) return Results.Unauthorized();
            var d = s.Data.Documents.FirstOrDefault(x => x.Id.ToString() == id && Owns(u, x));
            if (d == null) return Results.NotFound();
            var bytes = d.Base64 != null ? Convert.FromBase64String(d.Base64) : Encoding.UTF8.GetBytes(d.Text ?? "");
            return Results.File(bytes, d.ContentType, d.FileName);
        }
    }

    static string Nav(Store s, User u) =>
        "<nav><ul>" + string.Concat(s.MenuOf(u).Select(m => $"<li>{Link(m.Url, m.Caption)}</li>")) + "</ul><ul>"
        + string.Concat(new[] { (ScanQrCode, "Scan QR code"), (MyQuickPass, "MyQuickPass"), (Settings, "Settings"), ($"{LogOff}?userInitiated=true", "Log out") }
            .Select(l => $"<li>{Link(l.Item1, l.Item2)}</li>")) + "</ul></nav>";

    static string Table(IEnumerable<string[]> rows) =>
        "<table>" + string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(x => $"<td>{(x.StartsWith("<a ") ? x : E(x))}</td>")) + "</tr>")) + "</table>";

    static string Link(string href, string text) => $"<a href=\"{E(href)}\">{E(text)}</a>";
    static string E(string? x) => WebUtility.HtmlEncode(x ?? "");

    static IResult Html(string title, string body, int status = 200) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{E(title)}</title>"
        + $"<script>function NativeGoBack(){{history.back()}}</script></head><body><h1>{E(title)}</h1>{body}</body></html>",
        "text/html; charset=utf-8", statusCode: status);
}
