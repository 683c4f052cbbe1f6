/*
 * One region from the API: location id and name, polygon points taken from the JSON "coordinates"
 * field, a default activity id and the activity types offered there.
 */
using System.Text.Json.Serialization;

namespace RalriTec.Data.Geofence.Api.Dto;

public class GeofenceRegionDto
{
    [JsonPropertyName("locationId")]
    public int LocationId { get; set; }

    [JsonPropertyName("locationName")]
    public string LocationName { get; set; }

    [JsonPropertyName("coordinates")]
    public LocationPoint[] PolygonPoints { get; set; }

    [JsonPropertyName("defaultActivityId")]
    public int DefaultActivityId { get; set; }

    [JsonPropertyName("activities")]
    public ActivityTypeDto[] Activities { get; set; }
}
