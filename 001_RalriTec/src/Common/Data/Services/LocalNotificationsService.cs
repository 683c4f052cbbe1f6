/*
 * Shows local notifications through the Plugin.LocalNotification center, first asking for
 * notification permission when notifications are disabled. The overload that takes a region and
 * activities ignores both and forwards to the basic overload, so both produce the same
 * notification.
 */
using Plugin.LocalNotification;

namespace RalriTec.Common.Data.Services;

public class LocalNotificationsService : ILocalNotificationsService
{
    public async Task ShowNotification(string id, string title, string body, string returningData)
    {
        if (await LocalNotificationCenter.Current.AreNotificationsEnabled() == false)
        {
            // The outcome of the request is not checked, so the notification is still built and
            // shown afterwards.
            await LocalNotificationCenter.Current.RequestNotificationPermission();
        }

        // NotificationId is the id string's hash code, which .NET does not keep stable across
        // process runs. The notification is scheduled one second after the current local time.
        var notification = new NotificationRequest
        {
            NotificationId = id.GetHashCode(),
            Title = title,
            Description = body,
            ReturningData = returningData,
            Schedule =
            {
            NotifyTime = DateTime.Now.AddSeconds(1),
            },
        };
        await LocalNotificationCenter.Current.Show(notification);
    }
    
    public Task ShowNotification(string id, string title, string body, string returningData, string regionId, RalriTec.Data.Geofence.Manager.Entity.ActivityTypeEntity[] activities)
    {
        return ShowNotification(id, title, body, returningData);
    }

    public async Task CheckPermissionsAsync()
    {
        if (await LocalNotificationCenter.Current.AreNotificationsEnabled() == false)
        {
            await LocalNotificationCenter.Current.RequestNotificationPermission();
        }
    }
    
    public void ClearAll()
    {
        LocalNotificationCenter.Current.ClearAll();
    }
}
