/*
 * Fetches a user's rotation dates within a date range through ITordaVexApi, returning null on a
 * non-success status.
 */
using System.Globalization;
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public class RotationDatesService : IRotationDatesService
{
    private readonly ITordaVexApi _tordaVexApi;

    public RotationDatesService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<RotationDatesDto>> GetRotationsDatesAsync(string username, DateTime fromDate, DateTime toDate)
    {
        // Dates are sent in the invariant sortable format yyyy-MM-ddTHH:mm:ss, with no offset and
        // no culture-specific text.
        var response = await _tordaVexApi.GetRotationDatesAsync(username,
            fromDate.ToString("s", CultureInfo.InvariantCulture),
            toDate.ToString("s", CultureInfo.InvariantCulture));
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
