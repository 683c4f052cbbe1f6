/*
 * Returns rotation date entities between two dates and takes no username argument.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Manager;

public interface IRotationDatesManager
{
    Task<IList<RotationDatesEntity>> GetRotationDatesEntitiesAsync(DateTime fromDate, DateTime toDate);
}
