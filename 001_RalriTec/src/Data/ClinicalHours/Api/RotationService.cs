/*
 * Fetches a user's rotations through ITordaVexApi; a null result signals a non-success status.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public class RotationService : IRotationService
{
    private readonly ITordaVexApi _tordaVexApi;

    public RotationService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<RotationDto>> GetRotationsAsync(string username)
    {
        var response = await _tordaVexApi.GetRotationsAsync(username);
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
