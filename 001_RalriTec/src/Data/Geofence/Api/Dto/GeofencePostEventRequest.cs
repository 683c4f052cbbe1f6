/*
 * Wraps one or more events for posting; they are serialized under the JSON name GeoLocations.
 */
using System.Text.Json.Serialization;

namespace RalriTec.Data.Geofence.Api.Dto;

public class GeofencePostEventRequest
{
    public GeofencePostEventRequest(params GeofenceEventDto[] events)
    {
        Events = events;
    }

    [JsonPropertyName("GeoLocations")]
    public GeofenceEventDto[] Events { get; set; }
}
