/*
 * Drives the app's main web view. On construction it builds an authenticated URL for the stored
 * menu item, sets it as the source and starts the session. The view reports readiness through
 * WebViewInitialized, which completes InitializationTask, applies any pending deep link and starts
 * geofencing and device-info updates in the background. Commands handle QR scanning, file preview,
 * the geofence activity prompt and logout. The view supplies the back and reload interactions that
 * several of them call.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using RalriTec.Common.Data.Api.Dto;
using RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Extensions;
using RalriTec.Data.Login.Manager;
using RalriTec.UI.Menu;
using RalriTec.Data.Entities.Documents;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.Data.WebView.PlatformService;
using RalriTec.Data.WebView.Manager;

namespace RalriTec.UI.WebView;

public class WebViewPageViewModel : BaseViewModel
{
    private const string Tag = nameof(WebViewPageViewModel);
    /// <summary>
    /// Fallback menu id read from preferences when nothing has been stored.
    /// </summary>
    internal const int DefaultMenuItem = 123;
    private const int HomeMenuItem = 19;

    private readonly ISessionManager _sessionManager;
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly IDocumentPreviewService _documentPreviewService;
    private readonly IGeofencingManager _geofencingManager;
    private readonly IDocumentsManager _documentsManager;
    

    /// <summary>
    /// Completed by WebViewInitialized; TrySetResult lets repeated calls pass without throwing.
    /// </summary>
    private readonly TaskCompletionSource _initializationTaskCompletionSource = new TaskCompletionSource();
    private UrlWebViewSource _url;

    public WebViewPageViewModel(ISessionManager sessionManager,
        IAuthenticatorManager authenticatorManager,
        IDocumentPreviewService documentPreviewService, 
        IGeofencingManager geofencingManager,
        IDocumentsManager documentsManager)
    {
        _sessionManager = sessionManager;
        _authenticatorManager = authenticatorManager;
        _documentPreviewService = documentPreviewService;
        _geofencingManager = geofencingManager;
        _documentsManager = documentsManager;
        ReadQrCodeWebCommand = new AsyncRelayCommand(ReadQrCodeAsync);
        PreviewFileCommand = this.CreateCommandWithLoading<string>(PreviewFileAsync);
        GoToGeofencingPageCommand = new AsyncRelayCommand<string>(GoToGeofencingPageAsync);
        LogOutCommand = new AsyncRelayCommand<string>(LogOutAsync);

        var selectedMenuItem = Preferences.Get(MainMenuViewModel.SelectedMenuItemKey, DefaultMenuItem);
        // An id that reports IsNative is replaced by the home item 19. Otherwise the stored id,
        // for example the default 123, goes into the URL unchanged together with the current
        // username and token.
        var url = GetAuthenticatedWebViewUrl(selectedMenuItem.IsNative() ? HomeMenuItem : selectedMenuItem);
        
        Navigate(url);
        _sessionManager.StartSession();
    }

    public Task InitializationTask => _initializationTaskCompletionSource.Task;

    /// <summary>
    /// Passed to DownloadAsync on every preview; the setter lets it be replaced from outside.
    /// </summary>
    public CookieContainer Cookies { get; set; } = new CookieContainer();

    public UrlWebViewSource Url
    {
        get => _url;
        set => SetProperty(ref _url, value);
    }

    public IAsyncRelayCommand<string> LogOutCommand { get; }
    public IAsyncRelayCommand ReadQrCodeWebCommand { get; }
    /// <summary>
    /// Assigned by the view; the null-conditional calls make back and reload no-ops until then.
    /// </summary>
    public IRelayCommand? GoWebViewBackInteraction { get; set; }
    public IRelayCommand? ReloadInteraction { get; set; }
    public IAsyncRelayCommand<string>? GoToGeofencingPageCommand { get; set; }
    public IAsyncRelayCommand<string> PreviewFileCommand { get; }

    public void WebViewInitialized()
    {
        // Completed before the deep-link check, so awaiters of InitializationTask are released
        // even when no deep link is pending.
        _initializationTaskCompletionSource.TrySetResult();
        if (App.AppCache.Deeplink != null)
        {
            // A pending deep link overrides the constructor's URL and is cleared so it applies
            // only once.
            Url = App.AppCache.Deeplink.ToWebViewSource();
            App.AppCache.Deeplink = null;
        }

        // Neither job is awaited, so this method returns before geofencing setup or the
        // device-info update finishes.
        Task.Run(_geofencingManager.Init);
        Task.Run(async () =>
        {
            await _authenticatorManager.UpdateDeviceInfo();
        });
    }

    public void Reload()
    {
        ReloadInteraction?.Execute(null);
    }

    public void Navigate(string url)
    {
        Url = url.ToWebViewSource();
    }

    private async Task ReadQrCodeAsync()
    {
        LogService.LogInfo($"{nameof(WebViewPageViewModel)} ReadQrCodeAsync");

        var qrCodeResponse = await NavigationService.NavigateToReadQrCodePageWithResultAsync();

        // An empty result from the scan page only sends the web view back.
        if (qrCodeResponse == default(QrCodeResponse))
        {
            LogService.LogInfo($"{nameof(WebViewPageViewModel)} ReadQrCodeAsync qrCodeResponse is default");
            GoWebViewBackInteraction?.Execute(null);
            return;
        }

        // The view goes back unless a redirect URL replaced the page, and messages show in both
        // cases. For example, a response with only an ErrorMessage shows the error and then goes
        // back.
        var isGoBackRequired = true;

        if (qrCodeResponse.RedirectUrl.NotNullNorEmpty())
        {
            LogService.LogInfo(
                $"{Tag} {nameof(ReadQrCodeAsync)} qrCodeResponse.RedirectUrl {qrCodeResponse.RedirectUrl}");
            Url = qrCodeResponse.RedirectUrl.ToWebViewSource();
            isGoBackRequired = false;
        }

        if (qrCodeResponse.ErrorMessage.NotNullNorEmpty())
        {
            NavigationService.ShowError(qrCodeResponse.ErrorMessage);
        }

        if (qrCodeResponse.SuccessMessage.NotNullNorEmpty())
        {
            NavigationService.ShowSuccessPopup(qrCodeResponse.SuccessMessage);
        }

        if (isGoBackRequired)
        {
            GoWebViewBackInteraction?.Execute(null);
        }
    }

    private async Task PreviewFileAsync(string url)
    {
        // The id parameter is read only on download routes. If its value is a well-formed URI,
        // that value becomes the download address; otherwise the original url is used.
        if (url.Contains(UrlConstants.Route.HomeDownloadWithIdQuery) && TryParseUrlFromIdParam(url, out var urlFromId))
        {
            url = urlFromId;
        }

        Response<FileEntity> response = await _documentsManager.DownloadAsync(url, Cookies);

        if (response.IsSuccessful)
        {
            _documentPreviewService.Preview(response.Content);
        }
        else
        {
            NavigationService.ShowError(response.Error);
        }
    }

    private async Task GoToGeofencingPageAsync(string url)
    {
        // The url argument is unused. The view goes back only after the prompt completes.
        await _geofencingManager.PromptActivityTypeSelectionAsync(true);

        GoWebViewBackInteraction?.Execute(null);
    }


    private Task LogOutAsync(string url)
    {
        LogService.LogInfo($"{Tag} {nameof(LogOutAsync)} {url}");
        var isUserInitiated = ParseUserInitiatedQueryParam(url);
        LogService.LogInfo($"{Tag} {nameof(LogOutAsync)} isUserInitiated {isUserInitiated}");

        // Every step is synchronous; the completed task exists only to fit the async command
        // signature.
        _sessionManager.EndSession();
        _authenticatorManager.LogOut(isUserInitiated);
        NavigationService.NavigateToLoginPage();

        return Task.CompletedTask;
    }

    /// <summary>
    /// A missing or non-boolean parameter yields false, because TryParse leaves the out value false
    /// on failure. new Uri throws for a relative or malformed url.
    /// </summary>
    private bool ParseUserInitiatedQueryParam(string url)
    {
        bool.TryParse(
            HttpUtility.ParseQueryString(
                    new Uri(url).Query)
                .Get(UrlConstants.Parameter.UserInitiated),
            out var isUserInitiated);

        return isUserInitiated;
    }

    private bool TryParseUrlFromIdParam(string url, out string urlFromId)
    {
        // A missing id gives null, for which IsWellFormedUriString returns false, so the caller
        // keeps its original url.
        urlFromId = HttpUtility.ParseQueryString(
            new Uri(url).Query)
            .Get(UrlConstants.Parameter.Id);

        return Uri.IsWellFormedUriString(urlFromId, UriKind.RelativeOrAbsolute);
    }

    /// <summary>
    /// The constructor is the only caller here and always passes a value.
    /// </summary>
    private string GetAuthenticatedWebViewUrl(int? menuId)
    {
        return UrlConstants.GetAuthenticatedWebViewUrl(
            _authenticatorManager.Username,
            _authenticatorManager.Token,
            menuId);
    }
}
