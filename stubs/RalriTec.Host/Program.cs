// Stand-in for Android's MainApplication and MainActivity: creates the app with the stand-in platform, starts it and keeps it
// running (timers, background work) until Ctrl+C or the end of standard input; each page shown is printed by the stand-in host.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using RalriTec;
using RalriTec.Platforms.StandIn;

var mauiApp = MauiProgram.CreateMauiApp(new PlatformInitializer());
var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
app.SendStart();

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
_ = Task.Run(() =>
{
    // A line that is an http(s) link is an app link: the activity hands it to the app, as Android does.
    while (Console.ReadLine()?.Trim() is { } line)
    {
        if (Uri.TryCreate(line, UriKind.Absolute, out var link) && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            MainThread.BeginInvokeOnMainThread(() => App.NavigateWebViewToUrl(line));
    }
    stop.TrySetResult();
});
await stop.Task;
app.SendSleep();
