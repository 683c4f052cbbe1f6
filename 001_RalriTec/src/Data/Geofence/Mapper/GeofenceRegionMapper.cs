/*
 * Builds a user's geofence region entities from region DTOs. It drops repeated locations, derives
 * a center and radius from each polygon, and maps the region's activities through
 * ActivityTypeMapper.
 */
using RalriTec.Common.Data.Extensions;
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Data.Geofence.Mapper;

public static class GeofenceRegionMapper
{
    public static GeofenceRegionEntity[] Map(this GeofenceRegionDto[] dtos, string username)
    {
        // DistinctBy keeps only the first DTO for each LocationId, so later duplicates are
        // dropped.
        return dtos
            .DistinctBy(dto => dto.LocationId)
            .Select(dto => dto.Map(username)).ToArray();
    }

    private static GeofenceRegionEntity Map(this GeofenceRegionDto dto, string username)
    {
        var center = dto.PolygonPoints.GetCenter();
        // The radius is measured from the center just computed, so the center must come first.
        var radius = dto.PolygonPoints.GetRadius(center);

        return new GeofenceRegionEntity(
            dto.LocationId,
            username,
            dto.LocationName,
            dto.PolygonPoints,
            center,
            radius,
            dto.DefaultActivityId,
            dto.Activities.Map());
    }
}
