/*
 * JSON shape of one activity type, with id, name and color, as listed in GeofenceRegionDto.
 */
using System.Text.Json.Serialization;

namespace RalriTec.Data.Geofence.Api.Dto;

public class ActivityTypeDto
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("color")]
    public string Color { get; set; }
}
