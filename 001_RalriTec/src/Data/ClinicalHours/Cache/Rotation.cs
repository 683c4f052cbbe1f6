/*
 * Realm-persisted rotation record keyed by RotationId, with an optional name.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class Rotation : RealmObject
{
    [PrimaryKey]
    public int RotationId { get; set; }

    public string? Name { get; set; }
}
