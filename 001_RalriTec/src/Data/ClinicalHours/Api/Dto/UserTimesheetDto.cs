/*
 * Timesheet entry from the API; LocationId and Violations may be null, and the times are plain
 * DateTime values without an offset.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class UserTimesheetDto
{
    public int UserTimesheetId { get; set; }
    public int ActivityId { get; set; }
    public int RotationId { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime EndDateTime { get; set; }
    public bool IsMyQuickPass { get; set; }
    public int? LocationId { get; set; }
    public ViolationShortDto[]? Violations { get; set; }
}
