/*
 * Returns rotation date DTOs for a username between two DateTime bounds.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Api;

public interface IRotationDatesService
{
    Task<IList<RotationDatesDto>> GetRotationsDatesAsync(string username, DateTime fromDate, DateTime toDate);
}
