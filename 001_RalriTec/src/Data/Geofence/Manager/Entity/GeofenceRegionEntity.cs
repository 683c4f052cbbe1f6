/*
 * SQLite row for one region. The polygon center, the polygon points and the activities are stored
 * as JSON string columns, and [Ignore] properties deserialize them on first read and cache the
 * result. The primary key, UniqueId, combines username and region id. ShowDetailsCommand opens the
 * region's records page through the navigation service.
 */
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Geofence.Api.Dto;
using Newtonsoft.Json;
using SQLite;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace RalriTec.Data.Geofence.Manager.Entity;

public class GeofenceRegionEntity : IEntity
{
    private LocationPoint _polygonCenter;
    private LocationPoint[] _polygonPoints;
    private ActivityTypeEntity[] _activities;

    public GeofenceRegionEntity()
    {
        // Rows loaded by SQLite use this constructor, so the command must be created here as well.
        ShowDetailsCommand = new Command(ShowDetails);
    }

    public GeofenceRegionEntity(
        int id,
        string username,
        string name,
        LocationPoint[] polygonPoints,
        LocationPoint polygonCenter,
        double radius,
        int defaultActivityId,
        ActivityTypeEntity[] activities)
    {
        Id = id;
        Username = username;
        // For example, username "u1" and id 7 give "u1-7", so the same region id can be stored
        // once per user.
        UniqueId = $"{username}-{id}";
        Name = name;
        PolygonPoints = polygonPoints;
        PolygonCenter = polygonCenter;
        Radius = radius;
        DefaultActivityId = defaultActivityId;

        PolygonCenter = polygonCenter;
        PolygonPoints = polygonPoints;
        // The JSON columns are written only here; assigning PolygonCenter, PolygonPoints or
        // Activities later changes the cached object but not the stored text.
        PolygonCenterJson = JsonConvert.SerializeObject(polygonCenter);
        PolygonPointsJson = JsonConvert.SerializeObject(polygonPoints);
        // The activities argument is not kept; Activities is rebuilt from this JSON on first read.
        ActivitiesJson = JsonConvert.SerializeObject(activities);
        ShowDetailsCommand = new Command(ShowDetails);
    }

    /// <summary>
    /// JsonIgnore keeps the command out of Newtonsoft serialization of the entity.
    /// </summary>
    [JsonIgnore] public ICommand ShowDetailsCommand { get; }

    [PrimaryKey]
    public string? UniqueId { get; set; }

    public int Id { get; set; }

    public string Username { get; set; }

    public string Name { get; set; }

    public double Radius { get; set; }

    public int DefaultActivityId { get; set; }

    [Ignore]
    public LocationPoint PolygonCenter
    {
        get
        {
            // Deserializes only while the cached field is null, so the JSON column must be loaded
            // before the first read.
            return _polygonCenter ??= JsonConvert.DeserializeObject<LocationPoint>(PolygonCenterJson);
        }
        set => _polygonCenter = value;
    }

    [Ignore]
    public LocationPoint[] PolygonPoints
    {
        get
        {
            return _polygonPoints ??= JsonConvert.DeserializeObject<LocationPoint[]>(PolygonPointsJson);
        }
        set => _polygonPoints = value;
    }

    [Ignore]
    public ActivityTypeEntity[] Activities
    {
        get => _activities ??= JsonConvert.DeserializeObject<ActivityTypeEntity[]>(ActivitiesJson);
        set => _activities = value;
    }

    public string PolygonCenterJson { get; set; }

    public string PolygonPointsJson { get; set; }

    public string ActivitiesJson { get; set; }

    /// <summary>
    /// Shows the center as its stored JSON text rather than deserializing it.
    /// </summary>
    public override string ToString()
    {
        return
            $"{nameof(UniqueId)}={UniqueId}, {nameof(Name)}={Name}, PolygonCenter={PolygonCenterJson}, {nameof(Radius)}={Radius}";
    }

    private void ShowDetails()
    {
        // Looks up the navigation service when the command runs and passes this region; the
        // returned task is not awaited.
        ServiceHelper.GetService<INavigationService>().NavigateToGeofencingLocationRecordsAsync(this);
    }
}
