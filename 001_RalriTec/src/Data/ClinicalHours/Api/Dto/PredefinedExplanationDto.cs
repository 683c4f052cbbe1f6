/*
 * Predefined explanation from the API, keyed by DepartmentExplanationId.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class PredefinedExplanationDto
{
    public int DepartmentExplanationId { get; set; }
    public string? Explanation { get; set; }
}
