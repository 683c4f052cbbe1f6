/*
 * Plain model pairing a rotation id with its start and end dates.
 */
namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class RotationDatesEntity
{
    public int RotationId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
