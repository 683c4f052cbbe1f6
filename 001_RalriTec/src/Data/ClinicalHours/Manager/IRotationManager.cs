/*
 * Returns rotation entities; unlike the service layer, no username is passed.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Manager;

public interface IRotationManager
{
    Task<IList<RotationEntity>> GetRotationsEntitiesAsync();
}
