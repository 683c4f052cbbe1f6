/*
 * A longitude/latitude pair as JSON. The constructor takes longitude first. The parameterless
 * constructor lets serializers create instances.
 */
using System.Text.Json.Serialization;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.Geofence.Api.Dto;

public class LocationPoint
{
    public LocationPoint() { }

    public LocationPoint(double longitude, double latitude)
    {
        Longitude = longitude;
        Latitude = latitude;
    }

    [JsonPropertyName("longitude")]
    public double Longitude { get; set; }

    [JsonPropertyName("latitude")]
    public double Latitude { get; set; }
}
