// Stand-in for the Android platform services: biometric prompt, push token, document viewer, IP address and HTTP handler,
// driven through their public static answers by the host and the tests, and shown through StandIn.Phone.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Acr.UserDialogs;
using RalriTec.Common.Data.Api.Handlers;
using RalriTec.Data.Entities.Documents;
using RalriTec.Data.Login.PlatformService;
using RalriTec.Data.WebView.PlatformService;
using RalriTec.Resources.Languages;
using StandIn;

namespace RalriTec.Platforms.StandIn;

/// <summary>
/// Answers the app's platform interfaces from static values the host and tests set: Answer decides
/// the biometric result, Token is the push token, HasViewerApp picks showing a file or deleting it
/// with an alert, and the created handler throws unless Phone.NetworkAccess is Internet.
/// </summary>
public class BiometricAuthenticationService : IBiometricAuthenticationService
{
    public static bool Answer { get; set; } = true;

    public Task<bool> AuthenticateAsync()
    {
        Phone.Show($"Biometric prompt: {Strings.biometric_prompt_title} -> {(Answer ? "accepted" : "refused")}");
        if (!Answer)
        {
            UserDialogs.Instance.Toast("Authentication canceled");
        }

        return Task.FromResult(Answer);
    }
}

public class FirebaseMessagingTokenProvider : IFirebaseMessagingTokenProvider
{
    public static string Token { get; set; } = "push-" + Guid.NewGuid().ToString("N");

    public Task<string> GetTokenAsync() => Task.FromResult(Token);
}

public class DocumentPreviewService : IDocumentPreviewService
{
    public static bool HasViewerApp { get; set; } = true;

    public void Preview(FileEntity file)
    {
        if (HasViewerApp)
        {
            Phone.Show($"Document viewer: {file.Path} ({file.Type})");
            return;
        }

        file.Delete();
        UserDialogs.Instance.Alert(Strings.error_open_file_no_app_installed);
    }
}

public class IpAddressProvider : IIpAddressProvider
{
    public string IpAddress => NetworkInterface.GetAllNetworkInterfaces()
        .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
        .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
        .Select(address => address.Address)
        .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
        ?.ToString() ?? IPAddress.Loopback.ToString();
}

public class HttpMessageHandlerProvider : IHttpMessageHandlerProvider
{
    public HttpMessageHandler CreateHttpMessageHandler() => new PhoneNetworkHandler { InnerHandler = new HttpClientHandler() };

    // With the phone's network off, a request fails as it would on the phone.
    private class PhoneNetworkHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Phone.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet
                ? base.SendAsync(request, cancellationToken)
                : throw new HttpRequestException("The phone has no network");
    }
}
