/*
 * Registers the app's dependencies as singletons in a Microsoft dependency-injection collection:
 * device connectivity and preferences, a Refit client for ITordaVexApi, cache services and
 * repositories, then the services and managers that other code resolves. Each singleton is created
 * once, on first resolution, and shared after that. The platform initializer runs last with the
 * same collection. If it registers an interface already registered here, its registration is the
 * one that single-service resolution returns, because the last registration wins.
 */
using RalriTec.Common.Data.Api.Handlers;
using RalriTec.Common.Data.Api.Services;
using RalriTec.Common.Data.Cache;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.Data.Services;
using RalriTec.Data.ClinicalHours.Api;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.Geofence.Cache;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.Menu.Api;
using RalriTec.Data.Menu.Manager;
using RalriTec.Data.QrCode.Manager;
using RalriTec.Data.WebView.Manager;
using Refit;

namespace RalriTec.Common.Data.Helpers;

public static class IoCContainerFactory
{
    /// <summary>
    /// Its RegisterDependencies is called at the end of the factory's RegisterDependencies and
    /// receives the same collection.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterDependencies(IServiceCollection serviceCollection);
    }

    public static void RegisterDependencies(IServiceCollection services, IPlatformInitializer platformInitializer)
    {
        // The service type is inferred from each property's declared type, IConnectivity and
        // IPreferences in MAUI Essentials. The existing instances are shared; the container does
        // not create them.
        services.AddSingleton(Connectivity.Current);
        services.AddSingleton(Preferences.Default);
        // This factory runs when ITordaVexApi is first resolved. IHttpMessageHandlerProvider must
        // be registered by then, or GetRequiredService throws. The single HttpClient lives as long
        // as the singleton, and the Refit interface's relative paths resolve against
        // UrlConstants.BaseUrl.
        services.AddSingleton(serviceProvider => RestService.For<ITordaVexApi>(
            new HttpClient(serviceProvider.GetRequiredService<IHttpMessageHandlerProvider>().CreateHttpMessageHandler())
            {
                BaseAddress = new Uri(UrlConstants.BaseUrl)
            }));

        // This is an open generic registration: each closed ICacheService<T> gets its own
        // RealmCacheService<T> singleton.
        services.AddSingleton(typeof(ICacheService<>), typeof(RealmCacheService<>));
        services.AddSingleton<IRepository<GeofenceRegionEntity>, GeofenceRegionRepository>();
        services.AddSingleton<IRepository<GeofenceRecordEntity>, GeofenceRecordRepository>();

        services.AddSingleton<ILogService, LogService>();
        services.AddSingleton<ISessionManager, SessionManager>();
        services.AddSingleton<IAuthenticatorManager, AuthenticatorManager>();
        services.AddSingleton<IFirebaseMessagingManager, FirebaseMessagingManager>();
        services.AddSingleton<IGeofencingManager, GeofencingManager>();
        services.AddSingleton<IQrCodeManager, QrCodeManager>();
        services.AddSingleton<IDocumentsManager, DocumentsManager>();

        services.AddSingleton<IMainMenuService, MainMenuService>();
        services.AddSingleton<IMainMenuItemsCountService, MainMenuItemsCountService>();
        services.AddSingleton<IMainMenuManager, MainMenuManager>();
        services.AddSingleton<IMainMenuItemsCountManager, MainMenuItemsCountManager>();

        services.AddSingleton<IActivityService, ActivityService>();
        services.AddSingleton<ILocationService, LocationService>();
        services.AddSingleton<IRotationService, RotationService>();
        services.AddSingleton<IRotationDatesService, RotationDatesService>();
        services.AddSingleton<IPredefinedExplanationService, PredefinedExplanationService>();
        services.AddSingleton<IUserTimesheetService, UserTimesheetService>();
        services.AddSingleton<IActivityManager, ActivityManager>();
        services.AddSingleton<ILocationManager, LocationManager>();
        services.AddSingleton<IRotationManager, RotationManager>();
        services.AddSingleton<IRotationDatesManager, RotationDatesManager>();
        services.AddSingleton<IPredefinedExplanationManager, PredefinedExplanationManager>();
        services.AddSingleton<IUserTimesheetManager, UserTimesheetManager>();

        platformInitializer.RegisterDependencies(services);
    }
}
