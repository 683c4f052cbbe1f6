/*
 * Platform hook that starts monitoring an array of regions, stops monitoring, and reports on or
 * opens the location settings.
 */
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Data.Geofence.PlatformService;

public interface IGeofencingService
{
    void StartMonitoring(GeofenceRegionEntity[] regions);

    void StopMonitoring();

    bool LocationServicesEnabled { get; }

    void OpenLocationSettings();
}
