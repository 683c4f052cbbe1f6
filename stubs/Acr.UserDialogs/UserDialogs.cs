// Stand-in for the Acr.UserDialogs package: loading indicator, toast, alert and confirm, shown through StandIn.Phone.
using StandIn;

namespace Acr.UserDialogs;

public interface IUserDialogs
{
    void ShowLoading();
    void HideLoading();
    void Toast(string message);
    void Alert(string message);
    Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText);
}

public static class UserDialogs
{
    public static IUserDialogs Instance { get; } = new PhoneDialogs();

    sealed class PhoneDialogs : IUserDialogs
    {
        public void ShowLoading() => Phone.Show("Loading");
        public void HideLoading() => Phone.Show("Loading hidden");
        public void Toast(string message) => Phone.Show($"Toast: {message}");
        public void Alert(string message) => Phone.Show($"Alert: {message} [OK]");

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
        {
            // Answers at once with the preset Phone.ConfirmAnswer, whereas the real package shows
            // a dialog and waits for a tap.
            var answer = Phone.ConfirmAnswer;
            Phone.Show($"Confirm: {title}: {message} [{okText} | {cancelText}] -> {(answer ? okText : cancelText)}");
            return Task.FromResult(answer);
        }
    }
}
