/*
 * Fetches a user's activities through ITordaVexApi and returns the content on a success status, or
 * null otherwise, so callers must handle null.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public class ActivityService : IActivityService
{
    private readonly ITordaVexApi _tordaVexApi;

    public ActivityService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<ActivityDto>> GetActivitiesAsync(string username)
    {
        var response = await _tordaVexApi.GetActivitiesAsync(username);
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
