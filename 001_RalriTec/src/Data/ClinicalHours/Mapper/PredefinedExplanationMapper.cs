/*
 * Copies predefined explanations, an id plus its text, from API DTOs or cached records into
 * manager entities, and from DTOs into cached records. The list helpers run the single-item
 * conversion in order and return a new List of the same length.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using ClinicalHoursCache = RalriTec.Data.ClinicalHours.Cache;
namespace RalriTec.Data.ClinicalHours.Mapper;

public static class PredefinedExplanationMapper
{
    public static IList<PredefinedExplanationEntity> Map(this IList<PredefinedExplanationDto> predefinedExplanationsDtos) =>
        predefinedExplanationsDtos.Select(dto => dto.Map()).ToList();

    public static IList<PredefinedExplanationEntity> ToEntities(this IList<ClinicalHoursCache.PredefinedExplanation> predefinedExplanations) =>
        predefinedExplanations.Select(e => e.ToEntity()).ToList();

    /// <summary>
    /// The output type here is the input type of ToEntities, so a DTO sent through ToCache and then
    /// ToEntities ends with the same id and text that Map gives directly.
    /// </summary>
    public static IList<ClinicalHoursCache.PredefinedExplanation> ToCache(this IList<PredefinedExplanationDto> predefinedExplanationsDtos) =>
        predefinedExplanationsDtos.Select(dto => dto.ToCache()).ToList();
    
    /// <summary>
    /// Neither field is checked, so a null or empty explanation passes through unchanged.
    /// </summary>
    public static PredefinedExplanationEntity Map(this PredefinedExplanationDto predefinedExplanationDto ) =>
        new()
        {
            DepartmentExplanationId = predefinedExplanationDto.DepartmentExplanationId,
            Explanation = predefinedExplanationDto.Explanation
        };

    public static PredefinedExplanationEntity ToEntity(this ClinicalHoursCache.PredefinedExplanation predefinedExplanation) =>
        new()
        {
            DepartmentExplanationId = predefinedExplanation.DepartmentExplanationId,
            Explanation = predefinedExplanation.Explanation
        };
    
    public static ClinicalHoursCache.PredefinedExplanation ToCache(this PredefinedExplanationDto predefinedExplanationDto ) =>
        new()
        {
           DepartmentExplanationId = predefinedExplanationDto.DepartmentExplanationId,
           Explanation = predefinedExplanationDto.Explanation
        };
}
