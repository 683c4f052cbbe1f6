// Stand-in for the Android GeofencingService: monitors the regions it is given and, as the phone moves, hands the enter and
// exit transitions computed from each region's centre and radius to IGeofencingManager.HandleEventsAsync, as the OS callback does.
using Microsoft.Maui.Devices.Sensors;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Helpers;
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.Geofence.PlatformService;
using StandIn;

namespace RalriTec.Platforms.StandIn;

public class GeofencingService : IGeofencingService
{
    private readonly object _lock = new();
    private readonly HashSet<int> _inside = new();
    private GeofenceRegionEntity[] _regions = [];

    public GeofencingService()
    {
        Phone.LocationChanged += OnLocationChanged;
    }

    public bool LocationServicesEnabled => Phone.LocationServicesEnabled;

    public void OpenLocationSettings() => Phone.Show("Settings: location services");

    public void StartMonitoring(GeofenceRegionEntity[] regions)
    {
        lock (_lock)
        {
            _regions = regions;
            _inside.Clear();
            if (Phone.Location is { } location)
                _inside.UnionWith(regions.Where(region => IsInside(region, location)).Select(region => region.Id));
        }

        Phone.Show($"Geofencing: monitoring {regions.Length} location(s)");
    }

    public void StopMonitoring()
    {
        lock (_lock)
        {
            _regions = [];
            _inside.Clear();
        }

        Phone.Show("Geofencing: monitoring stopped");
    }

    private void OnLocationChanged(Location location)
    {
        var events = new List<GeofenceEventEntity>();
        lock (_lock)
        {
            foreach (var region in _regions)
            {
                var inside = IsInside(region, location);
                if (inside ? _inside.Add(region.Id) : _inside.Remove(region.Id))
                {
                    events.Add(new GeofenceEventEntity(region.Username, region.Id, location.Longitude, location.Latitude,
                        inside ? GeofenceTransition.Enter : GeofenceTransition.Exit, DateTime.Now));
                }
            }
        }

        if (events.Count > 0)
        {
            // Events are handled on the thread that called Phone.MoveTo, which waits until
            // HandleEventsAsync has finished; on Android, transitions arrive later through the
            // system's geofencing callback.
            ServiceHelper.GetService<IGeofencingManager>().HandleEventsAsync(false, events.ToArray()).GetAwaiter().GetResult();
        }
    }

    private static bool IsInside(GeofenceRegionEntity region, Location location) =>
        region.PolygonCenter.GetDistanceTo(new LocationPoint(location.Longitude, location.Latitude)) <= region.Radius;
}
