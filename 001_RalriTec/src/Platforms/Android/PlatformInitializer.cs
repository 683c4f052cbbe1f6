/*
 * Registers the Android implementations of the platform service interfaces into the dependency
 * injection collection. These cover the login token, biometrics, document preview, geofencing,
 * local notifications, IP address and HTTP handler providers. MainApplication passes an instance
 * of this class to MauiProgram.CreateMauiApp.
 */
using RalriTec.Common.Data.Services;
using Microsoft.Extensions.DependencyInjection;
using RalriTec.Data.Geofence.PlatformService;
using RalriTec.Platforms.Android.Services;
using RalriTec.Data.Login.PlatformService;
using RalriTec.Data.WebView.PlatformService;
using RalriTec.Common.Data.Api.Handlers;

namespace RalriTec.Platforms.Android;
public class PlatformInitializer : RalriTec.Common.Data.Helpers.IoCContainerFactory.IPlatformInitializer
{
    public void RegisterDependencies(IServiceCollection serviceCollection)
    {
        //Login
        serviceCollection.AddTransient<IFirebaseMessagingTokenProvider, FirebaseMessagingTokenProvider>();
        // Transient registrations give a new instance on every resolution.
        serviceCollection.AddTransient<IBiometricAuthenticationService, BiometricAuthenticationService>();

        //File Handling
        serviceCollection.AddTransient<IDocumentPreviewService, DocumentPreviewService>();

        //Geofence
        serviceCollection.AddSingleton<IGeofencingService, GeofencingService>(); //Needs to stay as singleton due to listeners of location change

        //UserTimesheets
        serviceCollection.AddSingleton<ILocalNotificationsService, RalriTec.Common.Data.Services.LocalNotificationsService>();

        //IpAddress
        serviceCollection.AddSingleton<IIpAddressProvider, Providers.IpAddressProvider>();
        // Singleton registrations share one instance for the app's lifetime, created on first
        // resolution.
        serviceCollection.AddSingleton<IHttpMessageHandlerProvider, Providers.HttpMessageHandlerProvider>();
    }
}
