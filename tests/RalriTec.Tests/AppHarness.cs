using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Mopups.Services;
using Plugin.LocalNotification;
using Plugin.LocalNotification.EventArgs;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Manager;
using RalriTec.Data.Login.Manager;
using RalriTec.Platforms.StandIn;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.Login;
using RalriTec.UI.Menu;
using RalriTec.UI.WebView;
using StandIn;
using TordaVexServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalriTec.Tests;

// Starts the server stand-in on a free loopback port and builds the app as the host does, on a fresh app-data folder.
public sealed class AppHarness : IAsyncDisposable
{
    private readonly WebApplication _server;
    private readonly List<MauiApp> _mauiApps = [];

    private AppHarness(WebApplication server, MauiApp mauiApp)
    {
        _server = server;
        MauiApp = mauiApp;
        _mauiApps.Add(mauiApp);
        App = (App)mauiApp.Services.GetRequiredService<IApplication>();
    }

    public MauiApp MauiApp { get; }
    public App App { get; }
    public Store Server => _server.Services.GetRequiredService<Store>();
    public string BaseUrl => _server.Urls.First();

    public static async Task<AppHarness> StartAsync(bool start = true)
    {
        var server = ServerApp.Build([]);
        // Port 0 has the OS pick a free port. Once the server has started, Urls holds the bound
        // address, so reading it must come after StartAsync.
        server.Urls.Add("http://127.0.0.1:0");
        await server.StartAsync();
        // This is set before the app is built below, because every test's server listens on a
        // different port.
        Environment.SetEnvironmentVariable("RALRITEC_BASE_URL", server.Urls.First());
        // Each harness gets its own app-data folder under the temp path, so no test sees another
        // test's files.
        Phone.AppDataDirectory = Path.Combine(Path.GetTempPath(), "ralritec-tests", Guid.NewGuid().ToString("N"));
        // Phone.Seen is locked here as in Count, since lines may be added from other threads. The
        // phone state is static and shared by all tests, which is why the assembly disables test
        // parallelization and each start resets it.
        lock (Phone.Seen) Phone.Seen.Clear();
        Phone.PermissionStatuses.Clear();
        Phone.PermissionAnswers.Clear();
        Phone.LocationServicesEnabled = true;
        Phone.NetworkAccess = Microsoft.Maui.Networking.NetworkAccess.Internet;
        Phone.ConfirmAnswer = true;
        BiometricAuthenticationService.Answer = true;
        LocalNotificationCenter.Shown.Clear();
        while (MopupService.Instance.PopupStack.Count > 0) await MopupService.Instance.PopAsync();
        // The process keeps one database, as a phone does: the fresh phone's app finds it empty.
        await SqLiteDatabaseBase.ClearAsync();

        var harness = new AppHarness(server, MauiProgram.CreateMauiApp(new PlatformInitializer()));
        // With start false, a test can set things up before the app receives its start.
        if (start) harness.App.SendStart();
        return harness;
    }

    // The person closes the app and opens it again: a new app on the same phone and server.
    public MauiApp Reopen()
    {
        var mauiApp = MauiProgram.CreateMauiApp(new PlatformInitializer());
        // Kept so DisposeAsync also ends this app's session.
        _mauiApps.Add(mauiApp);
        ((App)mauiApp.Services.GetRequiredService<IApplication>()).SendStart();
        return mauiApp;
    }

    public T Get<T>() => MauiApp.Services.GetRequiredService<T>();

    public Page MainPage => App.MainPage;

    public MainMenuViewModel Menu => ((AppShellViewModel)MainPage.BindingContext).MenuViewModel;

    // The person taps the menu item with that id.
    public void OpenMenuItem(int menuId) => Menu.ItemClickedCommand.Execute(Menu.MenuItemModels.Single(item => item.MenuId == menuId));

    // The modal page of that type on top, once shown.
    public async Task<TPage> ModalAsync<TPage>() where TPage : Page
    {
        await WaitUntil(() => MainPage.Navigation.ModalStack.LastOrDefault() is TPage);
        return (TPage)MainPage.Navigation.ModalStack.Last();
    }

    // The MyQuickPass log, shown modally in a navigation page.
    public async Task<GeofencingTabsPage> TabsModalAsync() => (GeofencingTabsPage)(await ModalAsync<NavigationPage>()).CurrentPage;

    public static bool Saw(string text) => Count(text) > 0;

    public static int Count(string text)
    {
        lock (Phone.Seen) return Phone.Seen.Count(line => line.Contains(text));
    }

    public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        // This polls every 20 ms. A condition already true returns without any delay; otherwise it
        // throws TimeoutException once timeoutMs has passed.
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met in time");
            await Task.Delay(20);
        }
    }

    // Logs in on the login page shown, as the person would (Remember Password logs in after the biometric prompt), and waits for
    // the web view's first load to end. Location services are off, and the person declines to turn them on.
    public async Task LogInAsync(string username = "jdoe", string password = "Resident#1", bool remember = false)
    {
        // Earlier prompts are counted so the wait below looks for a new one. For example, with 1
        // seen before, it waits until 2.
        var asked = Count("Confirm: Enable Location Services");
        Phone.LocationServicesEnabled = false;
        Phone.ConfirmAnswer = false;
        var login = ((LoginPage)Application.Current.MainPage).ViewModel;
        (login.Username, login.Password) = (username, password);
        // Remember Password logs in through AutoLogin, after the biometric prompt that StartAsync
        // answers with yes, rather than through LoginCommand.
        if (remember) login.AutoLogin = true;
        else await login.LoginCommand.ExecuteAsync(null);
        await FirstLoadAsync(username, asked + 1);
    }

    // The web view's first load ends, for a user with locations, in geofencing's start asking to turn location services on (with
    // them off, rather than opening the location permission page).
    public async Task FirstLoadAsync(string username = "jdoe", int asked = 1)
    {
        await WaitUntil(() => Application.Current.MainPage is AppShell { CurrentPage: WebViewPage page } && page.ViewModel.InitializationTask.IsCompleted);
        bool located;
        // This is read under Gate, the lock the server's handlers take.
        lock (Server.Gate) located = Server.FindUser(username)!.Regions is { Count: > 0 };
        // A user without regions is never asked, so waiting for the prompt would only time out.
        if (located) await WaitUntil(() => Count("Confirm: Enable Location Services") >= asked);
    }

    // Each app of the test logs out as the app does (its session ends, geofencing monitoring stops) and stops hearing notification
    // taps: on a phone its process would end with it, here the next test's app shares the process.
    public async ValueTask DisposeAsync()
    {
        foreach (var mauiApp in _mauiApps)
        {
            mauiApp.Services.GetRequiredService<ISessionManager>().EndSession();
            mauiApp.Services.GetRequiredService<IAuthenticatorManager>().LogOut(true);
            // CreateDelegate builds a delegate with the same target and method as the one
            // subscribed, and delegates with the same target and method compare equal, so -=
            // removes it. It throws if no method has that exact name.
            LocalNotificationCenter.Current.NotificationActionTapped -= (NotificationActionTappedEventHandler)Delegate.CreateDelegate(
                typeof(NotificationActionTappedEventHandler), mauiApp.Services.GetRequiredService<IApplication>(), "OnNotificationActionTapped");
        }

        await _server.StopAsync();
        await _server.DisposeAsync();
    }
}
