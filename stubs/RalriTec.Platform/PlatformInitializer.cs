// Stand-in for the Android PlatformInitializer: registers the stand-in platform services as the Android one registers its own.
using Microsoft.Extensions.DependencyInjection;
using RalriTec.Common.Data.Api.Handlers;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Geofence.PlatformService;
using RalriTec.Data.Login.PlatformService;
using RalriTec.Data.WebView.PlatformService;

namespace RalriTec.Platforms.StandIn;

public class PlatformInitializer : IoCContainerFactory.IPlatformInitializer
{
    public void RegisterDependencies(IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<IFirebaseMessagingTokenProvider, FirebaseMessagingTokenProvider>();
        serviceCollection.AddTransient<IBiometricAuthenticationService, BiometricAuthenticationService>();
        serviceCollection.AddTransient<IDocumentPreviewService, DocumentPreviewService>();
        serviceCollection.AddSingleton<IGeofencingService, GeofencingService>();
        serviceCollection.AddSingleton<ILocalNotificationsService, LocalNotificationsService>();
        serviceCollection.AddSingleton<IIpAddressProvider, IpAddressProvider>();
        serviceCollection.AddSingleton<IHttpMessageHandlerProvider, HttpMessageHandlerProvider>();
    }
}
