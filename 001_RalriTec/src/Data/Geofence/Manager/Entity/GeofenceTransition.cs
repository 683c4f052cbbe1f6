/*
 * Geofence transitions with Enter as 0, so a default value reads as Enter.
 */
namespace RalriTec.Data.Geofence.Manager.Entity;

public enum GeofenceTransition
{
    Enter = 0,
    Exit = 1
}
