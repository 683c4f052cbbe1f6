/*
 * Realm copy of a timesheet keyed by UserTimesheetId, so adding with update replaces the entry
 * that has the same id; violations are stored as embedded objects.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class UserTimesheet : RealmObject
{
    [PrimaryKey]
    public int UserTimesheetId { get; set; }

    public int ActivityId { get; set; }

    public int RotationId { get; set; }

    public DateTimeOffset StartDateTime { get; set; }

    public DateTimeOffset EndDateTime { get; set; }

    public bool IsMyQuickPass { get; set; }

    public int? LocationId { get; set; }

    public IList<ViolationShort>? Violations { get; set; }
}
