/*
 * Runs the password-reset screen. One command sends the entered email to the authenticator manager
 * while a loading indicator shows, then either returns to login with a success popup or shows the
 * failure's status message, or a general error if the call throws. The other command simply
 * returns to login.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Login.Manager;
using RalriTec.Resources.Languages;

namespace RalriTec.UI.Login.ForgotPassword;

public class ForgotPasswordPageViewModel : BaseViewModel
{
    private readonly IAuthenticatorManager _authenticatorManager;

    public ForgotPasswordPageViewModel(IAuthenticatorManager authenticatorManager)
    {
        _authenticatorManager = authenticatorManager;
    }

    /// <summary>
    /// Each read of this property builds a new command instance.
    /// </summary>
    public IAsyncRelayCommand ForgotPasswordCommand => new AsyncRelayCommand(ForgotPassword);

    public IRelayCommand BackToLoginCommand => new RelayCommand(BackToLogin);

    public string? Email { get; set; }

    public string Version => $"{VersionTracking.CurrentVersion} ({VersionTracking.CurrentBuild})";

    private async Task ForgotPassword()
    {
        // A null or empty email returns without any feedback.
        if (Email.IsNullOrEmpty()) return;
        
        NavigationService.ShowLoading();

        try
        {
            var result = await _authenticatorManager.PasswordReset(Email);

            // Hidden before navigating or reporting an error; the finally block hides it again,
            // which also covers the exception path.
            NavigationService.HideLoading();

            if (result.IsSuccessful)
            {
                NavigationService.NavigateToLoginPage();
                NavigationService.ShowSuccessPopup("Email Sent");
            }
            else
                NavigationService.ShowError(result.StatusMessage);
        }
        catch (Exception ex)
        {
            ex.Log();
            NavigationService.ShowError(Strings.error_general);
        }
        finally
        {
            NavigationService.HideLoading();
        }
    }

    private void BackToLogin()
    {
        NavigationService.NavigateToLoginPage();
    }
}
