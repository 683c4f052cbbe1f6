using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Mopups.Services;
using Plugin.LocalNotification;
using System.Reflection;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Manager;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.PlatformService;
using RalriTec.Platforms.StandIn;
using StandIn;
using TordaVexServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalriTec.Tests;

// Starts the server stand-in on a free loopback port and builds the app as the host does, on a fresh app-data folder.
public sealed class AppHarness : IAsyncDisposable
{
    private readonly WebApplication _server;

    private AppHarness(WebApplication server, MauiApp mauiApp)
    {
        _server = server;
        MauiApp = mauiApp;
        App = (App)mauiApp.Services.GetRequiredService<IApplication>();
    }

    public MauiApp MauiApp { get; }
    public App App { get; }
    public Store Server => _server.Services.GetRequiredService<Store>();
    public string BaseUrl => _server.Urls.First();

    public static async Task<AppHarness> StartAsync(bool start = true)
    {
        var server = ServerApp.Build([]);
        server.Urls.Add("http://127.0.0.1:0");
        await server.StartAsync();
        Environment.SetEnvironmentVariable("RALRITEC_BASE_URL", server.Urls.First());
        Phone.AppDataDirectory = Path.Combine(Path.GetTempPath(), "ralritec-tests", Guid.NewGuid().ToString("N"));
        lock (Phone.Seen) Phone.Seen.Clear();
        Phone.PermissionStatuses.Clear();
        Phone.PermissionAnswers.Clear();
        Phone.ConfirmAnswer = true;
        BiometricAuthenticationService.Answer = true;
        LocalNotificationCenter.Shown.Clear();
        while (MopupService.Instance.PopupStack.Count > 0) await MopupService.Instance.PopAsync();
        // A phone runs one app per process: a prompt that an earlier test's app left waiting must not hold GeofencingManager's
        // process-wide semaphores for the apps built after it.
        foreach (var field in typeof(GeofencingManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            if (field.GetValue(null) is SemaphoreSlim { CurrentCount: 0 } semaphore) semaphore.Release();
        }

        // Each app opens its own database, in its own app-data folder.
        typeof(SqLiteDatabaseBase).GetField("_database", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

        var harness = new AppHarness(server, MauiProgram.CreateMauiApp(new PlatformInitializer()));
        if (start) harness.App.SendStart();
        return harness;
    }

    public T Get<T>() => MauiApp.Services.GetRequiredService<T>();

    public Page MainPage => App.MainPage;

    public static bool Saw(string text)
    {
        lock (Phone.Seen) return Phone.Seen.Any(line => line.Contains(text));
    }

    public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met in time");
            await Task.Delay(20);
        }
    }

    // Leaves nothing waiting: the pages and popups the test left open are closed and the session ends. The container stays
    // alive, as background work that outlives the test still logs through it; only the phone's location stops reaching it.
    public async ValueTask DisposeAsync()
    {
        for (var i = 0; i < 10 && App.MainPage?.Navigation.ModalStack.Count > 0; i++)
        {
            App.SendBackButtonPressed();
            await Task.Delay(50);
        }

        while (MopupService.Instance.PopupStack.Count > 0) await MopupService.Instance.PopAsync();
        Get<ISessionManager>().EndSession();
        (Get<IGeofencingService>() as IDisposable)?.Dispose();
        // The web view page's first-load work runs 1.25 s after its page loaded: let it end here, so that it cannot take
        // the next test's deep link from the shared preferences.
        await Task.Delay(1500);
        await _server.StopAsync();
        await _server.DisposeAsync();
    }
}
