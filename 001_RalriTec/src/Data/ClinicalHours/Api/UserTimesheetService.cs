/*
 * Reads, updates and deletes timesheets through ITordaVexApi. Reads take the username as a
 * parameter, while update and delete use the signed-in username from IAuthenticatorManager.
 */
using System.Globalization;
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.Login.Manager;

namespace RalriTec.Data.ClinicalHours.Api;

public class UserTimesheetService : IUserTimesheetService
{
    private readonly ITordaVexApi _tordaVexApi;
    private readonly IAuthenticatorManager _authenticatorManager;

    public UserTimesheetService(ITordaVexApi tordaVexApi, IAuthenticatorManager authenticatorManager)
    {
        _tordaVexApi = tordaVexApi;
        _authenticatorManager = authenticatorManager;
    }

    public async Task<IList<UserTimesheetDto>> GetUserTimesheetsAsync(string username, DateTime fromDate, DateTime toDate)
    {
        // The range bounds are sent in invariant sortable format, without an offset.
        var response = await _tordaVexApi.GetUserTimesheetsAsync(username,
            fromDate.ToString("s", CultureInfo.InvariantCulture),
            toDate.ToString("s", CultureInfo.InvariantCulture));
        return response.IsSuccessStatusCode ? response.Content : null;
    }

    public async Task<UserTimesheetDto> UpdateUserTimesheetAsync(UserTimesheetDto userTimesheetDto)
    {
        var response = await _tordaVexApi.UpdateUserTimesheetAsync(_authenticatorManager.Username, userTimesheetDto);
        // The server reports only a bool, so on success the caller's own DTO is returned, not a
        // server copy; a false answer or a failed status gives null.
        return response.IsSuccessStatusCode && response.Content ? userTimesheetDto : null;
    }

    public async Task<bool> DeleteUserTimesheetsAsync(int[] userTimesheetIds)
    {
        var response = await _tordaVexApi.DeleteUserTimesheetsAsync(_authenticatorManager.Username, userTimesheetIds);
        // True only when the status is successful and the server answers true.
        return response.IsSuccessStatusCode && response.Content;
    }
}
