/*
 * Coordinates geofencing. It initializes, handles events with optional notification suppression,
 * updates and deletes records, sets activity types, prompts for a selection, syncs events and
 * returns a menu count.
 */
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Data.Geofence.Manager;

public interface IGeofencingManager
{
    Task Init();

    Task HandleEventsAsync(bool suppressNotifications, params GeofenceEventEntity[] geofenceEvents);

    Task UpdateRecordAsync(GeofenceRecordEntity recordEntity);

    Task SetActivityTypeIdAsync(string recordId, int activityTypeId);

    Task PromptActivityTypeSelectionAsync(bool isUserInitiated = false);

    Task SyncGeofenceEventsAsync(bool isUserInitiated = false);

    Task DeleteRecord(GeofenceRecordEntity recordEntity);

    Task<int> GetMenuCountAsync();
}
