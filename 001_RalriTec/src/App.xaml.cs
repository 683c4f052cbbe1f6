/*
 * Sets up app-wide behaviour: the constructor loads resources, hooks a shake gesture that asks to
 * share logs and a notification-tap handler, then opens the login page. Services come from
 * ServiceHelper the first time they are used and are kept in fields after that. Lifecycle
 * callbacks log each transition and start or stop the accelerometer. Resume checks whether the
 * session has expired, may restart geofencing, and refreshes whichever login, geofencing or
 * permissions page is showing. AppCache stores a pending deep link and a geofencing restart flag
 * in Preferences, so both outlive the App instance.
 */
using RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Extensions;
using RalriTec.UI.Geofencing.Tabs;
using Plugin.LocalNotification;
using Plugin.LocalNotification.EventArgs;
using NLog;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Login.Manager;
using Microsoft.Maui.Devices.Sensors;
using RalriTec.UI.Login;
using RalriTec.UI.LocationPermissions;

namespace RalriTec;

public partial class App : Application
{
    /// <summary>
    /// Prefix for log lines, so OnStart messages begin with "App".
    /// </summary>
    private const string Tag = nameof(App);
    /// <summary>
    /// Cache for the lazily resolved service; it stays null until SessionManager is first read.
    /// </summary>
    private ISessionManager _sessionManager;
    private ILogService _logService;
    private IGeofencingManager _geofencingManager;
    private IAuthenticatorManager _authenticatorManager;
    private INavigationService _navigationService;

    public App()
    {
        InitializeComponent();
        global::UI.Components.ResourcesProvider.SetResources(Current.Resources);
        //override the shake action to prompt log sending
        Accelerometer.ShakeDetected += (_, _) => { ShareLogsHelper.AskShareLogsAsync(); };
        // Taps are handled only while a session is active; see OnNotificationActionTapped.
        LocalNotificationCenter.Current.NotificationActionTapped += OnNotificationActionTapped;
        
        // This reads NavigationService, so the service container must be ready before App is
        // constructed.
        NavigationService.NavigateToLoginPage();
    }

    /// <summary>
    /// Each property resolves its service once with ??= and returns the cached instance after that.
    /// </summary>
    public INavigationService NavigationService => _navigationService ??= ServiceHelper.GetService<INavigationService>();
    public IGeofencingManager GeofencingManager => _geofencingManager ??= ServiceHelper.GetService<IGeofencingManager>();

    private ISessionManager SessionManager => _sessionManager ??= ServiceHelper.GetService<ISessionManager>();

    private IAuthenticatorManager AuthenticatorManager => _authenticatorManager ??= ServiceHelper.GetService<IAuthenticatorManager>();
    private ILogService LogService => _logService ??= ServiceHelper.GetService<ILogService>();

    public static void NavigateWebViewToUrl(string url)
    {
        var app = Application.Current as App;

        // Gives true only when the app exists and its session manager is running and expired; a
        // null app or manager gives false.
        bool SessionExpired()
        {
            var sessionManager = app?.SessionManager;

            return sessionManager is { IsRunning: true, IsSessionExpired: true };
        }

        var webViewPage = GetCurrentPage<UI.WebView.WebViewPage>();
        // If no web view is showing or the session has expired, the URL is saved instead of
        // opened. For example, a link that arrives while the login page is up ends up in
        // AppCache.Deeplink.
        if (webViewPage is null || SessionExpired())
        {
            AppCache.Deeplink = url;
            return;
        }

        webViewPage.ViewModel.Navigate(url);
    }

    public void Resume()
    {
        try
        {
            LogService.LogInfo($"App Resume");

            StartDetectingShake();
            SessionManager.CheckSessionExpired();

            // The flag is cleared before the background work starts, so a second Resume call does
            // not start Init again. Both tasks are fire-and-forget, so the catch below never sees
            // their exceptions.
            if (AppCache.ShouldReinitGeofencing)
            {
                AppCache.ShouldReinitGeofencing = false;
                Task.Run(GeofencingManager.Init);
                
                Task.Run(async () => { await AuthenticatorManager.UpdateDeviceInfo(null); });
            }

            // GetCurrentPage checks only MainPage, so a login page shown modally is not found
            // here.
            var loginPage = GetCurrentPage<LoginPage>();


            if (loginPage is not null)
            {
                LogService.LogInfo($"App GetCurrentPage is LoginPage");

                // The early return skips the permissions-page refresh below.
                Task.Run(loginPage.ViewModel.DoAutoLoginIfAuthorised);
                return;
            }
            else
            {
                // Finds the first modal NavigationPage whose current page is the geofencing tabs
                // page; the refresh command is started without being awaited.
                var geofencingTabsPage = (Current.MainPage.Navigation.ModalStack.FirstOrDefault(page =>
                    page is NavigationPage { CurrentPage: GeofencingTabsPage }) as NavigationPage)?.CurrentPage as GeofencingTabsPage;

                geofencingTabsPage?.ViewModel.RefreshEventsCommand.ExecuteAsync(null);
            }

            // A modal LocationPermissionsPage re-runs its appearing logic so it picks up
            // permission changes made outside the app.
            var locationPermissionsPage = Current.MainPage.Navigation.ModalStack.OfType<LocationPermissionsPage>()
                .FirstOrDefault();
            locationPermissionsPage?.ViewModel.OnViewAppearing();
        }
        catch (Exception exception)
        {
            exception.Log();
        }
    }

    protected override void OnStart()
    {
        LogService.LogInfo($"{Tag} {nameof(OnStart)}, "
                           + $"AppVersion = {AppInfo.VersionString} ({AppInfo.BuildString}), "
                           + $"Device = {DeviceInfo.Manufacturer} {DeviceInfo.Model} "
                           + $"{DeviceInfo.Platform} {DeviceInfo.VersionString}");

        // These global handlers only log, and they are attached once in OnStart.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        StartDetectingShake();
    }

    protected override void OnSleep()
    {
        LogService.LogInfo($"App OnSleep");

        StopDetectingShake();
    }

    protected override void OnResume()
    {
        LogService.LogInfo($"App OnResume");

        // On iOS, OnResume stops here and never calls Resume.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return;
        }

        Resume();
    }

    private static TPage GetCurrentPage<TPage>() where TPage : Page
    {
        var mainPage = Current.MainPage;

        // Matches MainPage itself, then the current page of a NavigationPage or Shell; in every
        // other case it returns null.
        return mainPage switch
        {
            TPage homePage => homePage,
            NavigationPage { CurrentPage: TPage } navPage => (TPage)navPage.CurrentPage,
            Shell { CurrentPage: TPage } shell => (TPage)shell.CurrentPage,
            _ => default
        };
    }

    private static void TaskSchedulerOnUnobservedTaskException(
        object sender,
        UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
    {
        unobservedTaskExceptionEventArgs.Exception.Log();
    }

    private static void CurrentDomainOnUnhandledException(
        object sender,
        UnhandledExceptionEventArgs unhandledExceptionEventArgs)
    {
        // ExceptionObject is typed as object, so values that are not exceptions are ignored.
        if (unhandledExceptionEventArgs.ExceptionObject is Exception exception)
        {
            exception.Log();
        }
    }

    private void OnNotificationActionTapped(NotificationActionEventArgs notificationArgs)
    {
        // Taps are ignored when no session is running or the session has expired.
        if (SessionManager.IsRunning == false || SessionManager.IsSessionExpired)
        {
            return;
        }

        // Only notifications whose returning data matches the geofencing identifier open the
        // activity-type prompt.
        if (notificationArgs.Request.ReturningData == AppConstants.Geofencing.Identifier)
        {
            Task.Run(async () => { await GeofencingManager.PromptActivityTypeSelectionAsync(true); });
        }
    }

    private void StartDetectingShake()
    {
        try
        {
            // The IsMonitoring check makes repeated calls from OnStart and Resume harmless.
            if (Accelerometer.IsMonitoring)
            {
                return;
            }

            // Turn on accelerometer
            Accelerometer.Start(SensorSpeed.Default);
        }
        catch (Exception exception)
        {
            LogService.Log(exception);
        }
    }

    private void StopDetectingShake()
    {
        try
        {
            // Stopping is skipped when monitoring is already off.
            if (Accelerometer.IsMonitoring == false)
            {
                return;
            }

            // Turn off accelerometer
            Accelerometer.Stop();
        }
        catch (Exception exception)
        {
            LogService.Log(exception);
        }
    }

    public static class AppCache
    {
        private const string DeeplinkKey = nameof(Deeplink);
        private const string ShouldReinitGeofencingKey = nameof(ShouldReinitGeofencing);

        public static string Deeplink
        {
            // Gives null when no deep link has been stored.
            get => Preferences.Get(DeeplinkKey, null);
            set => Preferences.Set(DeeplinkKey, value);
        }

        public static bool ShouldReinitGeofencing
        {
            // Defaults to false, so geofencing is restarted only after some code sets the flag.
            get => Preferences.Get(ShouldReinitGeofencingKey, false);
            set => Preferences.Set(ShouldReinitGeofencingKey, value);
        }
    }
}
