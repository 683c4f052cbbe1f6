/*
 * Holds the regions array; without an attribute, Locations uses the serializer's default naming.
 */
namespace RalriTec.Data.Geofence.Api.Dto;

public class GeofencingRegionsResponse
{
    public GeofenceRegionDto[] Locations { get; set; }
}
