/*
 * Three violation statuses numbered from 1; a default zero value matches none of them.
 */
namespace RalriTec.Data.ClinicalHours.Api.Dto;

public enum ViolationStatus
{
    Compliant = 1,
    NonCompliant = 2,
    Potential = 3
}
