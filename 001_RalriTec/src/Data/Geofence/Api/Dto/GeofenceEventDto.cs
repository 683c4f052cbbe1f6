/*
 * JSON body for one geofence event: location, activity type and enter and exit times, each with an
 * optional adjusted counterpart. Id is left unset by both constructors.
 */
using System.Text.Json.Serialization;

namespace RalriTec.Data.Geofence.Api.Dto;

[Serializable]
public class GeofenceEventDto
{
    /// <summary>
    /// Parameterless constructor used when the serializer creates the object.
    /// </summary>
    public GeofenceEventDto() { }

    /// <summary>
    /// Fills only the original values, so the three adjusted properties stay null.
    /// </summary>
    public GeofenceEventDto(
        int locationId,
        int activityTypeId,
        DateTimeOffset enterTime,
        DateTimeOffset exitTime)
    {
        LocationId = locationId;
        ActivityTypeId = activityTypeId;
        EnterTime = enterTime;
        ExitTime = exitTime;
    }

    /// <summary>
    /// Fills both the original and the adjusted values; any adjusted value may be null.
    /// </summary>
    public GeofenceEventDto(
        int locationId,
        int activityTypeId,
        int? adjustedActivityTypeId,
        DateTimeOffset enterTime,
        DateTimeOffset? adjustedEnterTime,
        DateTimeOffset exitTime,
        DateTimeOffset? adjustedExitTime)
    {
        LocationId = locationId;
        ActivityTypeId = activityTypeId;
        AdjustedActivityTypeId = adjustedActivityTypeId;
        EnterTime = enterTime;
        AdjustedEnterTime = adjustedEnterTime;
        ExitTime = exitTime;
        AdjustedExitTime = adjustedExitTime;
    }

    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("locationId")]
    public int LocationId { get; set; }

    [JsonPropertyName("activityTypeId")]
    public int ActivityTypeId { get; set; }

    [JsonPropertyName("adjustedActivityTypeId")]
    public int? AdjustedActivityTypeId { get; set; }

    [JsonPropertyName("enterTime")]
    public DateTimeOffset EnterTime { get; set; }

    [JsonPropertyName("adjustedEnterTime")]
    public DateTimeOffset? AdjustedEnterTime { get; set; }

    /// <summary>
    /// Nullable here, although both constructors always supply an exit time.
    /// </summary>
    [JsonPropertyName("exitTime")]
    public DateTimeOffset? ExitTime { get; set; }

    [JsonPropertyName("adjustedExitTime")]
    public DateTimeOffset? AdjustedExitTime { get; set; }
}
