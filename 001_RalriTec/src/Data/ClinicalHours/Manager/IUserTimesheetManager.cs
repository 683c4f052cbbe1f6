/*
 * Timesheet operations on entities: reading by username and date range, updating one record, and
 * deleting ids passed as params so callers can list them inline.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Manager;

public interface IUserTimesheetManager
{
    Task<IList<UserTimesheetEntity>> GetUserTimesheetsAsync(string username, DateTime fromDate, DateTime toDate);
    Task<UserTimesheetEntity> UpdateUserTimesheetAsync(UserTimesheetEntity userTimesheetEntity);
    Task<bool> DeleteUserTimesheetsAsync(params int[] userTimesheetIds);
}
