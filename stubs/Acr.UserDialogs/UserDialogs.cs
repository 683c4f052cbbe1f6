// Stand-in for the Acr.UserDialogs package: loading indicator, toast, alert and confirm, shown through StandIn.Phone.
using StandIn;

namespace Acr.UserDialogs;

public enum MaskType { Black, Gradient, Clear, None }

public interface IUserDialogs
{
    void ShowLoading(string title = null, MaskType? maskType = null);
    void HideLoading();
    void Toast(string message, TimeSpan? dismissTimer = null);
    void Alert(string message, string title = null, string okText = null);
    Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
}

public static class UserDialogs
{
    public static IUserDialogs Instance { get; } = new PhoneDialogs();

    sealed class PhoneDialogs : IUserDialogs
    {
        public void ShowLoading(string title = null, MaskType? maskType = null) => Phone.Show(title == null ? "Loading" : $"Loading: {title}");
        public void HideLoading() => Phone.Show("Loading hidden");
        public void Toast(string message, TimeSpan? dismissTimer = null) => Phone.Show($"Toast: {message}");
        public void Alert(string message, string title = null, string okText = null) => Phone.Show($"Alert: {Titled(title, message)} [{okText ?? "OK"}]");

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var answer = Phone.ConfirmAnswer;
            okText ??= "OK";
            cancelText ??= "Cancel";
            Phone.Show($"Confirm: {Titled(title, message)} [{okText} | {cancelText}] -> {(answer ? okText : cancelText)}");
            return Task.FromResult(answer);
        }

        static string Titled(string title, string message) => string.IsNullOrEmpty(title) ? message : $"{title}: {message}";
    }
}
