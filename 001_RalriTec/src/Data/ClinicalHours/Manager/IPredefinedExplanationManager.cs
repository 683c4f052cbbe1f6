/*
 * Returns predefined explanation entities without a username argument, unlike the service.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Manager;

public interface IPredefinedExplanationManager
{
    Task<IList<PredefinedExplanationEntity>> GetPredefinedExplanationsAsync();
}
