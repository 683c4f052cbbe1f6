/*
 * Location record from the API: an id and an optional name.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class LocationDto
{
    public int LocationId { get; set; }
    public string? LocationName { get; set; }
}
