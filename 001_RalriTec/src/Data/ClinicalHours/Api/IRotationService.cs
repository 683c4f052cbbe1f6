/*
 * Returns rotation DTOs for a given username as an asynchronous list.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public interface IRotationService
{
    Task<IList<RotationDto>> GetRotationsAsync(string username);
}
