// Stand-in for Plugin.LocalNotification's UseLocalNotification() builder extension: the stand-in center drops the tap listeners of an app built before.
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

public static class LocalNotificationBuilderExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder)
    {
        LocalNotificationCenter.Reset();
        return builder;
    }
}
