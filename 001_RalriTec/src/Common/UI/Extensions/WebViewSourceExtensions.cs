/*
 * Wraps a URL string in a UrlWebViewSource so it can be given to a web view.
 */
namespace RalriTec.Common.UI.Extensions;

public static class WebViewSourceExtensions
{
    public static UrlWebViewSource ToWebViewSource(this string url) => new() { Url = url };
}
