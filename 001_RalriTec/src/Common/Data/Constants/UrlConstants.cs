/*
 * Builds app URLs from a base URL read from the RALRITEC_BASE_URL environment variable, plus fixed
 * route and query-parameter names.
 */
namespace RalriTec.Common.Data.Constants;

public static class UrlConstants
{
    /// <summary>
    /// Read on every access; null when the variable is unset.
    /// </summary>
    public static string BaseUrl => Environment.GetEnvironmentVariable("RALRITEC_BASE_URL");

    public static class Route
    {
        public const string AuthenticatedStart = "/Mobile/AuthenticatedStart";
        public const string Settings = "/Settings";
        public const string Download = "/Download";
        public const string DownloadQuery = "/Download?";
        public const string CommentDownloads = "/CommentDownloads";
        public const string HomeDownloadWithIdQuery = "/Home/Download?id=";
        public const string ScanQrCode = "/Mobile/Native/ScanQrCode";
        public const string MyQuickPass = "/Mobile/Native/MyQuickPass";
        public const string LogOff = "/Account/LogOff";
    }

    public static class Parameter
    {
        public const string Username = "username";
        public const string Token = "token";
        public const string MenuId = "menuId";
        public const string UserInitiated = "userInitiated";
        public const string Id = "id";
    }

    /// <summary>
    /// Absolute URLs pass through unchanged; otherwise leading slashes are trimmed and a single one
    /// is inserted, so "/Settings" and "Settings" both give "{base}/Settings".
    /// </summary>
    public static string GetUrlWithBase(string route) =>
        Uri.IsWellFormedUriString(route, UriKind.Absolute) ? route : $"{BaseUrl}/{route?.TrimStart('/')}";

    /// <summary>
    /// Username and token are escaped, with null becoming empty; for example "a b", "t" and menu 5
    /// give "…/Mobile/AuthenticatedStart?username=a%20b&amp;token=t&amp;menuId=5", and menuId is
    /// left out when null.
    /// </summary>
    public static string GetAuthenticatedWebViewUrl(string username, string token, int? menuId) =>
        GetUrlWithBase(Route.AuthenticatedStart)
        + $"?{Parameter.Username}={Uri.EscapeDataString(username ?? string.Empty)}"
        + $"&{Parameter.Token}={Uri.EscapeDataString(token ?? string.Empty)}"
        + (menuId.HasValue ? $"&{Parameter.MenuId}={menuId}" : string.Empty);
}
