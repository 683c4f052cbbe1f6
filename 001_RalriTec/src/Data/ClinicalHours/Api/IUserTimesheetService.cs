/*
 * Reads timesheets for a username and date range, updates one and returns the DTO, and deletes
 * several ids, reporting the result as a bool.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public interface IUserTimesheetService
{
    Task<IList<UserTimesheetDto>> GetUserTimesheetsAsync(string username, DateTime fromDate, DateTime toDate);
    Task<UserTimesheetDto> UpdateUserTimesheetAsync(UserTimesheetDto userTimesheetDto);
    Task<bool> DeleteUserTimesheetsAsync(int[] userTimesheetIds);
}
