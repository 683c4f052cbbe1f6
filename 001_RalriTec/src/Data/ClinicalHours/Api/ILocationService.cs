/*
 * Returns location DTOs for a given username as an asynchronous list.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public interface ILocationService
{
    Task<IList<LocationDto>> GetLocationsAsync(string username);
}
