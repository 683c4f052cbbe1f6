/*
 * Activity record from the API: an id plus an optional name and color.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public class ActivityDto
{
    public int ActivityId { get; set; }
    public string? Name { get; set; }
    public string? Color { get; set; }
}
