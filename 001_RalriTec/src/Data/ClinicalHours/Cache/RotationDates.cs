/*
 * Realm copy of rotation dates, with no primary key declared.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class RotationDates : RealmObject
{
    public int RotationId { get; set; }

    public DateTimeOffset StartDate { get; set; }

    public DateTimeOffset EndDate { get; set; }
}
