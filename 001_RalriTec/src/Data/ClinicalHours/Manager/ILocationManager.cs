/*
 * Returns location entities and, unlike the matching service, needs no username.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Manager;

public interface ILocationManager
{
    Task<IList<LocationEntity>> GetLocationsEntitiesAsync();
}
