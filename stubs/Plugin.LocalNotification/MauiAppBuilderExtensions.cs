// Stand-in for Plugin.LocalNotification's UseLocalNotification() builder extension: nothing to set up, the stand-in center is ready.
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

public static class LocalNotificationBuilderExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
}
