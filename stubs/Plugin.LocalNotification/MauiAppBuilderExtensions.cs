// Stand-in for Plugin.LocalNotification's UseLocalNotification() builder extension: the stand-in center needs no setup.
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

public static class LocalNotificationBuilderExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder)
    {
        return builder;
    }
}
