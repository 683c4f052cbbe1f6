/*
 * Returns activity entities; unlike the service, it takes no username argument.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Manager;

public interface IActivityManager
{
    Task<IList<ActivityEntity>> GetActivityEntitiesAsync();
}
