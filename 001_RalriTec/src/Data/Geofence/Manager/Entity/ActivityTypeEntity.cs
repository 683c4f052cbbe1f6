/*
 * Local activity type with id, name and color; GeofenceRegionEntity stores an array of these as
 * JSON.
 */
namespace RalriTec.Data.Geofence.Manager.Entity;

public class ActivityTypeEntity
{
    public ActivityTypeEntity(int id, string name, string color)
    {
        Id = id;
        Name = name;
        Color = color;
    }

    public int Id { get; set; }

    public string Name { get; set; }

    public string Color { get; set; }
}
