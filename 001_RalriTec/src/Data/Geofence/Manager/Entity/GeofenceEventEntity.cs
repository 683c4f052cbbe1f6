/*
 * SQLite row for one raw geofence transition: user, location, coordinates, transition kind and
 * time, keyed by a fresh GUID string. The constructor does not set IsSynced or ActivityTypeId, so
 * they start as false and 0.
 */
using RalriTec.Common.Data.Cache.SqLite;
using SQLite;

namespace RalriTec.Data.Geofence.Manager.Entity;

public class GeofenceEventEntity : IEntity
{
    /// <summary>
    /// Parameterless constructor so SQLite can create rows; Id stays null until it is assigned.
    /// </summary>
    public GeofenceEventEntity() { }

    public GeofenceEventEntity(
        string username,
        int locationId,
        double longitude,
        double latitude,
        GeofenceTransition transition,
        DateTime time)
    {
        Id = Guid.NewGuid().ToString();
        Username = username;
        LocationId = locationId;
        Longitude = longitude;
        Latitude = latitude;
        Transition = transition;
        Time = time;
    }

    [PrimaryKey]
    public string Id { get; set; }

    public string Username { get; set; }

    public int LocationId { get; set; }

    public double Longitude { get; set; }

    public double Latitude { get; set; }

    public GeofenceTransition Transition { get; set; }

    public DateTime Time { get; set; }

    public bool IsSynced { get; set; }

    public int ActivityTypeId { get; set; }
}
