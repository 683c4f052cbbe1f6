/*
 * Code-behind for the login page: it hands the view model to the base page, and its tap handlers
 * copy a messaging token to the clipboard, open certificate seal pages in the browser, toggle the
 * auto-login box and show or hide the password.
 */
using CommunityToolkit.Maui.ApplicationModel;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Login.PlatformService;

namespace RalriTec.UI.Login;

public partial class LoginPage : BasePage<LoginPageViewModel> {
    public LoginPage(LoginPageViewModel viewModel) : base(viewModel) {
        InitializeComponent();
    }

    /// <summary>
    /// The token provider is resolved from the service locator on each tap, and the token it
    /// returns is copied to the clipboard.
    /// </summary>
    private async void VersionLabelTapped(object sender, EventArgs e) {
        await Clipboard.SetTextAsync(await ServiceHelper.GetService<IFirebaseMessagingTokenProvider>().GetTokenAsync());
    }

    private async void CertSslTapped(object sender, EventArgs e) {
        await Browser.OpenAsync("https://secure.ssl.com/site_seals/SITE_SEAL_ID/site_report");
    }

    private async void CertPciDssTapped(object sender, EventArgs e) {
        await Browser.OpenAsync("https://www.securitymetrics.com/site_certificate?id=CERTIFICATE_ID&tk=CERTIFICATE_TOKEN");
    }

    private async void CertTrusteTapped(object sender, EventArgs e) {
        await Browser.OpenAsync("https://privacy.truste.com/privacy-seal/validation?rid=SEAL_ID");
    }

    /// <summary>
    /// Flips the checkbox from a separate tap target.
    /// </summary>
    private void TapGestureRecognizer_OnTapped(object? sender, TappedEventArgs e) {
        AutoLoginCheckBox.IsChecked = !AutoLoginCheckBox.IsChecked;
    }

    /// <summary>
    /// Each click swaps the entry between masked and plain text.
    /// </summary>
    private void ImageButton_OnClicked(object? sender, EventArgs e) {
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
    }
}
