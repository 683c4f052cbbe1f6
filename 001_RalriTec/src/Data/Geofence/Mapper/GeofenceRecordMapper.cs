/*
 * Converts geofence records between stored entities and API event DTOs in both directions. The
 * list and array overloads map each element through the single-item overloads, and only the
 * DTO-to-entity direction needs a username, which it stamps on every record.
 */
using RalriTec.Common.Data.Helpers;
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Data.Geofence.Mapper;

public static class GeofenceRecordMapper
{
    public static GeofenceEventDto[] Map(this List<GeofenceRecordEntity> records)
    {
        return records.Select(Map).ToArray();
    }

    public static GeofenceEventDto Map(this GeofenceRecordEntity recordEntity)
    {
        // A record with no adjusted exit time yet is sent with a default value instead of null.
        return new GeofenceEventDto(
            recordEntity.LocationId,
            recordEntity.ActivityTypeId,
            recordEntity.AdjustedEnterTime,
            recordEntity.AdjustedExitTime ?? default);
    }

    public static GeofenceRecordEntity[] Map(this GeofenceEventDto[] dtos, string username)
    {
        return dtos.Select(r => r.Map(username)).ToArray();
    }

    public static GeofenceRecordEntity Map(this GeofenceEventDto dto, string username)
    {
        // Adjusted times fall back to the raw times: for example, EnterTime 09:00 with no
        // AdjustedEnterTime stores 09:00 as both. The exit stays null only when both exit times
        // are missing, and .DateTime drops the offset.
        return new GeofenceRecordEntity(
            username,
            dto.LocationId,
            dto.ActivityTypeId,
            dto.EnterTime.DateTime)
        {
            RemoteId = dto.Id,
            AdjustedEnterTime = (dto.AdjustedEnterTime ?? dto.EnterTime).DateTime,
            OriginExitTime = dto.ExitTime?.DateTime,
            AdjustedExitTime = (dto.AdjustedExitTime ?? dto.ExitTime)?.DateTime
        };
    }
}
