/*
 * Returns predefined explanation DTOs for a username as an asynchronous list.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public interface IPredefinedExplanationService
{
    Task<IList<PredefinedExplanationDto>> GetPredefinedExplanationsAsync(string username);
}
