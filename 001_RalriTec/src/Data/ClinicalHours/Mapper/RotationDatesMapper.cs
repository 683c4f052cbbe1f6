/*
 * Moves rotation start and end dates between API DTOs, manager entities and cached records. DTOs
 * and entities hold plain DateTime values while the cached record holds DateTimeOffset, so the
 * cache conversions add or drop an offset. The list helpers apply the single-item methods in
 * order.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using ClinicalHoursCache = RalriTec.Data.ClinicalHours.Cache;
namespace RalriTec.Data.ClinicalHours.Mapper;

public static class RotationDatesMapper
{
    public static IList<RotationDatesEntity> Map(this IList<RotationDatesDto> rotationDatesDtos) =>
        rotationDatesDtos.Select(dto => dto.Map()).ToList();

    public static IList<RotationDatesEntity> ToEntities(this IList<ClinicalHoursCache.RotationDates> rotationDates) =>
        rotationDates.Select(t => t.ToEntity()).ToList();

    public static IList<ClinicalHoursCache.RotationDates> ToCache(this IList<RotationDatesDto> rotationDatesDtos) =>
        rotationDatesDtos.Select(dto => dto.ToCache()).ToList();
    
    public static RotationDatesEntity Map(this RotationDatesDto rotationDatesDto ) =>
        new()
        {
            RotationId = rotationDatesDto.RotationId,
            StartDate = rotationDatesDto.StartDate,
            EndDate = rotationDatesDto.EndDate
        };

    /// <summary>
    /// Reading .DateTime keeps the clock time but drops the offset, giving a value of Unspecified
    /// kind; for example, 08:00 at +02:00 comes back as 08:00, not 06:00 UTC.
    /// </summary>
    public static RotationDatesEntity ToEntity(this ClinicalHoursCache.RotationDates rotationDates) =>
        new()
        {
            RotationId = rotationDates.RotationId,
            StartDate = rotationDates.StartDate.DateTime,
            EndDate = rotationDates.EndDate.DateTime,
        };
    
    /// <summary>
    /// new DateTimeOffset(DateTime) takes its offset from the value's Kind: zero for Utc, and the
    /// local zone's offset for Local or Unspecified.
    /// </summary>
    public static ClinicalHoursCache.RotationDates ToCache(this RotationDatesDto rotationDatesDto ) =>
        new()
        {
           RotationId = rotationDatesDto.RotationId,
           StartDate = new DateTimeOffset(rotationDatesDto.StartDate),
           EndDate = new DateTimeOffset(rotationDatesDto.EndDate)
        };
}
