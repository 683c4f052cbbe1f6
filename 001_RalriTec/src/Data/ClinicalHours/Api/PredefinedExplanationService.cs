/*
 * Fetches a user's predefined explanations through ITordaVexApi, returning the content on a
 * success status and null on any other status.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public class PredefinedExplanationService : IPredefinedExplanationService
{
    private readonly ITordaVexApi _tordaVexApi;

    public PredefinedExplanationService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<PredefinedExplanationDto>> GetPredefinedExplanationsAsync(string username)
    {
        var response = await _tordaVexApi.GetPredefinedExplanationsAsync(username);
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
