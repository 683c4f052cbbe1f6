/*
 * Two calculation rules numbered from 1, so a zero value matches neither.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public enum CalculationRule
{
    RotationStartEndDates = 1,
    RotationBlockDates = 2
}
