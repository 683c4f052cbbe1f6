/*
 * A rotation's id together with its start and end dates.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class RotationDatesDto
{
    public int RotationId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
