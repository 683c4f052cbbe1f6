/*
 * Returns activity DTOs for a given username; the matching manager takes no username.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public interface IActivityService
{
    Task<IList<ActivityDto>> GetActivitiesAsync(string username);
}
