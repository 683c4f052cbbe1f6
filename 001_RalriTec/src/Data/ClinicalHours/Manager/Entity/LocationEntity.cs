/*
 * Plain location model with an empty constructor for object initializers and a two-argument one.
 * Clone copies the id and name into a new instance.
 */
namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class LocationEntity
{
    public LocationEntity()
    {

    }

    public LocationEntity(int locationId, string locationName)
    {
        LocationId = locationId;
        LocationName = locationName;
    }

    public int LocationId { get; set; }
    public string? LocationName { get; set; }

    public LocationEntity Clone()
    {
        return new LocationEntity
        {
            LocationId = LocationId,
            LocationName = LocationName
        };
    }
}
