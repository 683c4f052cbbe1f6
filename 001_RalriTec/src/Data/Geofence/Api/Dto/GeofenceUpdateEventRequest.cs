/*
 * Body that updates an event's adjusted fields; each one is nullable, so any can be left unset.
 */
using System.Text.Json.Serialization;

namespace RalriTec.Data.Geofence.Api.Dto;

public class GeofenceUpdateEventRequest
{
    [JsonPropertyName("adjustedActivityTypeId")]
    public int? AdjustedActivityTypeId { get; set; }

    [JsonPropertyName("adjustedEnterTime")]
    public DateTime? AdjustedEnterTime { get; set; }

    [JsonPropertyName("adjustedExitTime")]
    public DateTime? AdjustedExitTime { get; set; }
}
