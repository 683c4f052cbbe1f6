/*
 * Converts rotations, an id and a name, from API DTOs or cached records into manager entities, and
 * from DTOs into cached records; the list helpers map each element in order into a new List.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using ClinicalHoursCache = RalriTec.Data.ClinicalHours.Cache;
namespace RalriTec.Data.ClinicalHours.Mapper;

public static class RotationMapper
{
    public static IList<RotationEntity> Map(this IList<RotationDto> rotationsDtos) =>
        rotationsDtos.Select(dto => dto.Map()).ToList();

    public static IList<RotationEntity> ToEntities(this IList<ClinicalHoursCache.Rotation> rotations) =>
        rotations.Select(t => t.ToEntity()).ToList();

    /// <summary>
    /// Element count and order are kept, so index i of the result matches index i of the input; an
    /// empty list yields an empty list.
    /// </summary>
    public static IList<ClinicalHoursCache.Rotation> ToCache(this IList<RotationDto> rotationsDtos) =>
        rotationsDtos.Select(dto => dto.ToCache()).ToList();
    
    public static RotationEntity Map(this RotationDto rotationDto ) =>
        new()
        {
            RotationId = rotationDto.RotationId,
            Name = rotationDto.Name
        };

    public static RotationEntity ToEntity(this ClinicalHoursCache.Rotation rotation) =>
        new()
        {
            RotationId = rotation.RotationId,
            Name = rotation.Name
        };

    public static ClinicalHoursCache.Rotation ToCache(this RotationDto rotationDto ) =>
        new()
        {
            RotationId = rotationDto.RotationId,
            Name = rotationDto.Name
        };
}
