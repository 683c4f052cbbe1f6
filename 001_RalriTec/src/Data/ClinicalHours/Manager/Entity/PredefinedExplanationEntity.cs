/*
 * Plain explanation model holding a department explanation id and its text.
 */
namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class PredefinedExplanationEntity
{
    public int DepartmentExplanationId { get; set; }
    public string Explanation { get; set; }
}
