/*
 * Short violation summary, with its status held as the ViolationStatus enum.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class ViolationShortDto
{
    public int ViolationId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public ViolationStatus ViolationStatus { get; set; }
}
