/*
 * SQLite row for one stay in a region, keyed by a fresh GUID DatabaseId. RemoteId stays empty
 * until it is assigned, and GeofenceRecord shows overlaps only while it is empty. The constructor
 * sets the origin and adjusted enter times to the same value and leaves both exit times null.
 */
using RalriTec.Common.Data.Cache.SqLite;
using SQLite;

namespace RalriTec.Data.Geofence.Manager.Entity;

public class GeofenceRecordEntity : IEntity
{
    /// <summary>
    /// Parameterless constructor so SQLite can create rows.
    /// </summary>
    public GeofenceRecordEntity() { }

    public GeofenceRecordEntity(string username, int locationId, int activityTypeId, DateTime enterTime)
    {
        DatabaseId = Guid.NewGuid().ToString();
        Username = username;
        LocationId = locationId;
        ActivityTypeId = activityTypeId;
        OriginEnterTime = enterTime;
        AdjustedEnterTime = OriginEnterTime;
    }

    [PrimaryKey]
    public string DatabaseId { get; set; }

    public string RemoteId { get; set; }

    public string Username { get; set; }

    public int LocationId { get; set; }

    public DateTime AdjustedEnterTime { get; set; }

    public DateTime? AdjustedExitTime { get; set; }

    public DateTime OriginEnterTime { get; set; }

    public DateTime? OriginExitTime { get; set; }

    public int ActivityTypeId { get; set; }
}
