/*
 * Shows local notifications that carry returning data; one overload also attaches a region id and
 * activity types. Permissions are checked separately.
 */
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Common.Data.Services;

public interface ILocalNotificationsService
{
    Task ShowNotification(string id, string title, string body, string returningData);
    Task ShowNotification(string id, string title, string body, string returningData, string regionId, ActivityTypeEntity[] activities);
    Task CheckPermissionsAsync();
    void ClearAll();
}
