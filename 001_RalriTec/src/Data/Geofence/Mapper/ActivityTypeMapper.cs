/*
 * Turns each activity type DTO into an entity with the same id, name and color, keeping array
 * order; GeofenceRegionMapper uses it for each region's activities.
 */
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Data.Geofence.Mapper;

public static class ActivityTypeMapper
{

    public static ActivityTypeEntity[] Map(this ActivityTypeDto[] activityTypeDtos)
    {
        return activityTypeDtos.Select(dto =>
            new ActivityTypeEntity(
                dto.Id,
                dto.Name,
                dto.Color)).ToArray();
    }
}
