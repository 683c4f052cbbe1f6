/*
 * Fetches a user's locations through ITordaVexApi; a non-success status yields null rather than an
 * exception or an empty list.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public class LocationService : ILocationService
{
    private readonly ITordaVexApi _tordaVexApi;

    public LocationService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<LocationDto>> GetLocationsAsync(string username)
    {
        var response = await _tordaVexApi.GetLocationsAsync(username);
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
