/*
 * Shows an AndroidX BiometricPrompt that accepts weak or strong biometrics or the device PIN,
 * pattern or password, and reports the outcome as a Task<bool>. AuthenticateAsync checks
 * availability first. It then links the callback-based prompt to async code through a
 * TaskCompletionSource, which the nested callback completes: true on success, or false after an
 * error toast.
 */
using Acr.UserDialogs;
using AndroidX.Biometric;
using AndroidX.Fragment.App;
using RalriTec.Data.Login.PlatformService;
using RalriTec.Resources.Languages;

namespace RalriTec.Platforms.Android.Services;
public class BiometricAuthenticationService : IBiometricAuthenticationService
{
    /// <summary>
    /// OnAuthenticationFailed is not overridden. After a single unrecognised attempt the prompt
    /// therefore stays open and the task stays pending.
    /// </summary>
    private class AuthenticationCallback : BiometricPrompt.AuthenticationCallback
    {
        private readonly TaskCompletionSource<bool> _taskCompletionSource;

        public AuthenticationCallback(TaskCompletionSource<bool> taskCompletionSource)
        {
            _taskCompletionSource = taskCompletionSource;
        }

        /// <summary>
        /// User cancellation also arrives here as an error, so it gives false and shows its
        /// message.
        /// </summary>
        public override void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
        {
            UserDialogs.Instance.Toast(errString.ToString());
            _taskCompletionSource.SetResult(false);
        }

        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
        {
            _taskCompletionSource.SetResult(true);
        }
    }

    //https://developer.android.com/reference/Java/androidx/biometric/BiometricManager?hl=en#BIOMETRIC_STRONG()
    // Authenticators should match https://developer.apple.com/documentation/localauthentication/lacontext/evaluatepolicy(_:localizedreason:reply:)?language=objc
    private int Authenticators => BiometricManager.Authenticators.BiometricWeak | BiometricManager.Authenticators.BiometricStrong | BiometricManager.Authenticators.DeviceCredential;

    private BiometricPrompt.PromptInfo BiometricPromptInfo => new BiometricPrompt.PromptInfo.Builder().SetTitle(Strings.biometric_prompt_title).SetSubtitle(Strings.biometric_prompt_subtitle).SetAllowedAuthenticators(Authenticators).Build();

    /// <summary>
    /// This is queried again on every call. Any result other than BiometricSuccess, such as no
    /// hardware or nothing enrolled, makes AuthenticateAsync return false at once.
    /// </summary>
    private int CanAuthenticate => BiometricManager.From(Platform.AppContext).CanAuthenticate(Authenticators);

    public Task<bool> AuthenticateAsync()
    {
        if (CanAuthenticate != BiometricManager.BiometricSuccess)
        {
            return Task.FromResult(false);
        }

        var taskCompletionSource = new TaskCompletionSource<bool>();

        // BiometricPrompt needs a FragmentActivity as host. Any other current activity, or none,
        // gives false.
        if (Platform.CurrentActivity is FragmentActivity fragmentActivity)
        {
            var biometricPrompt = new BiometricPrompt(fragmentActivity, new AuthenticationCallback(taskCompletionSource));

            // The returned task completes later, from the callback, not when this call returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                biometricPrompt.Authenticate(BiometricPromptInfo);
            });
        }
        else
        {
            taskCompletionSource.SetResult(false);
        }

        return taskCompletionSource.Task;
    }
}
