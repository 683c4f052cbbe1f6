/*
 * Rotation record from the API: an id and an optional name.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class RotationDto
{
    public int RotationId { get; set; }
    public string? Name { get; set; }
}
