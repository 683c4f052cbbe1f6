/*
 * Realm-persisted location record keyed by LocationId, with an optional display name.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class Location : RealmObject
{
    [PrimaryKey]
    public int LocationId { get; set; }

    public string? LocationName { get; set; }
}
