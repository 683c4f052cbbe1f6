/*
 * Converts location records between three shapes: API DTOs become manager entities, cached records
 * become entities, and DTOs become cached records. Each list method passes every element through
 * the matching single-item method and builds a new List, so later changes to the input list do not
 * touch the result.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using ClinicalHoursCache = RalriTec.Data.ClinicalHours.Cache;
namespace RalriTec.Data.ClinicalHours.Mapper;

public static class LocationMapper
{
    /// <summary>
    /// An empty input gives an empty list. A null list throws from Select, and a null element
    /// throws inside Map when its fields are read.
    /// </summary>
    public static IList<LocationEntity> Map(this IList<LocationDto> locationsDtos) =>
        locationsDtos.Select(dto => dto.Map()).ToList();

    public static IList<LocationEntity> ToEntities(this IList<ClinicalHoursCache.Location> locations) =>
        locations.Select(t => t.ToEntity()).ToList();

    public static IList<ClinicalHoursCache.Location> ToCache(this IList<LocationDto> locationsDtos) =>
        locationsDtos.Select(dto => dto.ToCache()).ToList();
    
    public static LocationEntity Map(this LocationDto locationDto ) =>
        new()
        {
            LocationId = locationDto.LocationId,
            LocationName = locationDto.LocationName
        };

    public static LocationEntity ToEntity(this ClinicalHoursCache.Location location) =>
        new()
        {
            LocationId = location.LocationId,
            LocationName = location.LocationName
        };
    
    public static ClinicalHoursCache.Location ToCache(this LocationDto locationDto ) =>
        new()
        {
           LocationId = locationDto.LocationId,
           LocationName = locationDto.LocationName
        };
}
