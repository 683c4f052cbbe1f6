/*
 * Realm-persisted activity record keyed by ActivityId, holding an optional name and color string.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class Activity : RealmObject
{
    [PrimaryKey]
    public int ActivityId { get; set; }

    public string? Name { get; set; }

    public string? Color { get; set; }
}
