/*
 * Resolves its session, log and navigation services through ServiceHelper and hooks page
 * navigation. On every Navigating event it sets Cancel when the URL contains a route given to
 * CancelNavigationWhenUrlContains. It then logs the URL, broadcasts a WebViewNavigatedMessage,
 * extends the session, and runs the first registered command whose key appears in the URL. This
 * handling also runs for cancelled navigations. On Android the Navigated event feeds the same
 * handler, so a navigation that raises both events is handled twice. Commands must be registered
 * with RegisterCommandForUrl before the matching navigation happens.
 */
using CommunityToolkit.Mvvm.Messaging;
using RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.Data.Messages;
using RalriTec.Common.Data.Services;

namespace RalriTec.Common.UI.Controls;

public class TordaVexWebView : WebView
{
    private const string Tag = nameof(TordaVexWebView);
    private readonly ISessionManager _sessionManager;
    private readonly ILogService _logService;
    private readonly INavigationService _navigationService;
    /// <summary>
    /// Stays null until CancelNavigationWhenUrlContains is called, and null means nothing is
    /// cancelled. Each call replaces the earlier list instead of adding to it.
    /// </summary>
    private string[]? _routesToCancelNavigation;
    /// <summary>
    /// Keys are matched as substrings of the URL. When several keys match, the first in dictionary
    /// enumeration order wins.
    /// </summary>
    private readonly Dictionary<string, System.Windows.Input.ICommand> _urlToCommandDictionary = new();

    public static readonly BindableProperty LoadingProgressProperty = BindableProperty.Create(
        nameof(LoadingProgress),
        typeof(int),
        typeof(TordaVexWebView),
        DeviceInfo.Platform == DevicePlatform.Android ? 0 : 25,
        BindingMode.OneWay
    );

    public TordaVexWebView()
    {
        _sessionManager = ServiceHelper.GetService<ISessionManager>();
        _logService = ServiceHelper.GetService<ILogService>();
        _navigationService = ServiceHelper.GetService<INavigationService>();
        Navigating += OnNavigating;

        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            Navigated += OnNavigated;
        }
    }

    public int LoadingProgress
    {
        get => (int)GetValue(LoadingProgressProperty);
        set => SetValue(LoadingProgressProperty, value);
    }

    public void CancelNavigationWhenUrlContains(params string[] routes)
    {
        _routesToCancelNavigation = routes;
    }

    public void RegisterCommandForUrl(string url, System.Windows.Input.ICommand command)
    {
        // Dictionary.Add throws ArgumentException if the same url key is registered twice.
        _urlToCommandDictionary.Add(url, command);
    }

    public void HandleDownload(string url)
    {
        // Looks up the command by comparing the key to three download route keys exactly, not by
        // substring. If none is registered, the default pair has a null Value, and the call is
        // skipped.
        _urlToCommandDictionary.FirstOrDefault(it =>
            it.Key == UrlConstants.Route.Download
            || it.Key == UrlConstants.Route.DownloadQuery
            || it.Key == UrlConstants.Route.CommentDownloads
        ).Value?.Execute(url);
    }

    public void OpenNativeMenu()
    {
        // Shell properties are changed on the main thread, so this can be called from any thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Shell.Current.FlyoutBehavior = FlyoutBehavior.Locked;
            Shell.Current.FlyoutBehavior = FlyoutBehavior.Flyout;
            Shell.Current.FlyoutIsPresented = true;
        });
    }

    public void MobileShowErrorMessage(string message)
    {
        _navigationService.ShowError(message, null);
    }

    private void OnNavigating(object sender, WebNavigatingEventArgs webNavigatingEventArgs)
    {
        var url = webNavigatingEventArgs.Url;
        // Cancel is set before HandleNavigationToUrl runs. A blocked URL still logs, broadcasts
        // and triggers its registered command.
        webNavigatingEventArgs.Cancel = ShouldCancelNavigation(url);
        HandleNavigationToUrl(url);
    }

    private void OnNavigated(object sender, WebNavigatedEventArgs webNavigatedEventArgs)
    {
        HandleNavigationToUrl(webNavigatedEventArgs.Url);
    }

    private void HandleNavigationToUrl(string url)
    {
        _logService.LogInfo($"{Tag} {nameof(HandleNavigationToUrl)} {url}");
        WeakReferenceMessenger.Default.Send(new WebViewNavigatedMessage(url));
        _sessionManager.ExtendSession();
        FindCommand(url)?.Execute(url);
    }

    private bool ShouldCancelNavigation(string url)
    {
        // If the list is null, Any yields null, and "== true" turns that into false. Contains is
        // case-sensitive, and an empty route would cancel every URL.
        return _routesToCancelNavigation?.Any(url.Contains) == true;
    }

    private System.Windows.Input.ICommand? FindCommand(string url)
    {
        // When no key matches, FirstOrDefault returns the default pair, whose Value is null. The
        // caller's "?." then skips execution.
        return _urlToCommandDictionary.FirstOrDefault(it => url.Contains(it.Key)).Value;
    }
}
