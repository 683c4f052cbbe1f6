/*
 * Shows a web view whose navigations to certain routes are cancelled and handed to view-model
 * commands instead, and reveals it after its first completed navigation.
 */
using RalriTec.Common.Data.Constants;
using RalriTec.Common.UI.Abstract;
using Plugin.LocalNotification;

namespace RalriTec.UI.WebView;

public partial class WebViewPage : BasePage<WebViewPageViewModel>
{
	/// <summary>
	/// Admits one caller at a time, so Navigated events that overlap cannot run the reveal sequence
	/// twice.
	/// </summary>
	readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
	bool _webViewInitialized;

	public WebViewPage(WebViewPageViewModel viewModel) : base(viewModel)
	{
		InitializeComponent();

		WebView.CancelNavigationWhenUrlContains(UrlConstants.Route.Download, UrlConstants.Route.CommentDownloads,
			UrlConstants.Route.ScanQrCode, UrlConstants.Route.MyQuickPass, UrlConstants.Route.LogOff);
		WebView.RegisterCommandForUrl(UrlConstants.Route.Download, ViewModel.PreviewFileCommand);
		WebView.RegisterCommandForUrl(UrlConstants.Route.CommentDownloads, ViewModel.PreviewFileCommand);
		WebView.RegisterCommandForUrl(UrlConstants.Route.ScanQrCode, ViewModel.ReadQrCodeWebCommand);
		WebView.RegisterCommandForUrl(UrlConstants.Route.MyQuickPass, ViewModel.GoToGeofencingPageCommand);
		WebView.RegisterCommandForUrl(UrlConstants.Route.LogOff, ViewModel.LogOutCommand);
		ViewModel.GoWebViewBackInteraction = new RelayCommand(WebView.GoBack);
		ViewModel.ReloadInteraction = new RelayCommand(WebView.Reload);
	}

	private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
	{
		// Not awaited, so the handler returns while the reveal keeps running.
		WebViewInitialized();
	}

	protected override bool OnBackButtonPressed()
	{
		// Returning true keeps the page open and lets the web page's script handle going back.
		WebView.Eval("NativeGoBack();");
		return true;
	}

	private async Task WebViewInitialized()
	{
		await _semaphoreSlim.WaitAsync();
		
		try
		{
			// Later navigations take the semaphore, see the flag and return at once.
			if (_webViewInitialized) return;

			await Task.Delay(1000);
			ProgressLabel.Opacity = 0;
			WebView.Opacity = 1;
			await Task.Delay(250);
			LoadingView.IsVisible = false;

			ViewModel.WebViewInitialized();
			// Set only after the view model call returns, so if that call throws, the next
			// navigation runs the reveal again.
			_webViewInitialized = true;
		}
		finally
		{
			_semaphoreSlim.Release();
		}
	}
}
