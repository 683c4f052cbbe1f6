/*
 * Realm-persisted explanation text, one object per entry, keyed by DepartmentExplanationId.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class PredefinedExplanation : RealmObject
{
    [PrimaryKey]
    public int DepartmentExplanationId { get; set; }

    public string? Explanation { get; set; }
}
