/*
 * Geometry and time helpers for geofences: distances between points, a center and covering radius
 * for a set of points, and detection of records whose adjusted times overlap.
 */
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Common.Data.Extensions;

public static class GeofenceExtensions
{
    private const double EarthRadiusMeters = 6371000;

    /// <summary>
    /// Haversine distance in meters, using a mean Earth radius of 6,371 km.
    /// </summary>
    public static double GetDistanceTo(this LocationPoint from, LocationPoint to)
    {
        double Radians(double degrees) => degrees * Math.PI / 180;
        var dLat = Radians(to.Latitude - from.Latitude);
        var dLon = Radians(to.Longitude - from.Longitude);
        var a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(Radians(from.Latitude)) * Math.Cos(Radians(to.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * EarthRadiusMeters * Math.Asin(Math.Sqrt(a));
    }

    public static LocationPoint GetCenter(this LocationPoint[] points)
    {
        // Duplicate coordinates, such as a closing point that repeats the first, are dropped so
        // they don't weight the average; an empty array makes Average throw.
        var corners = points.DistinctBy(p => (p.Longitude, p.Latitude)).ToArray();
        return new LocationPoint(corners.Average(p => p.Longitude), corners.Average(p => p.Latitude));
    }

    /// <summary>
    /// The largest distance from the center to any point, so the circle covers every point.
    /// </summary>
    public static double GetRadius(this LocationPoint[] points, LocationPoint center) =>
        points.Max(point => center.GetDistanceTo(point));

    /// <summary>
    /// A record with no exit time is measured up to now.
    /// </summary>
    public static bool LessThanFiveMinutes(this GeofenceRecordEntity record) =>
        (record.AdjustedExitTime ?? DateTime.Now) - record.AdjustedEnterTime < TimeSpan.FromMinutes(5);

    public static IEnumerable<GeofenceRecordEntity> GetOverlappingRecords(this GeofenceRecordEntity record, List<GeofenceRecordEntity> records)
    {
        if (record.LessThanFiveMinutes())
            return [];

        // A record matches when it contains this one, is contained by it, or this one's start or
        // end falls strictly inside it; same-id and short records are excluded. For example,
        // 9:00–10:00 against 9:30–11:00 matches through the end clause, while 9:00–10:00 against
        // 10:00–11:00 does not.
        return records.Where(otherRecord => record.DatabaseId != otherRecord.DatabaseId
            && (record.AdjustedEnterTime > otherRecord.AdjustedEnterTime && record.AdjustedExitTime < otherRecord.AdjustedExitTime
            || record.AdjustedEnterTime <= otherRecord.AdjustedEnterTime && record.AdjustedExitTime >= otherRecord.AdjustedExitTime
            || record.AdjustedEnterTime > otherRecord.AdjustedEnterTime && record.AdjustedEnterTime < otherRecord.AdjustedExitTime
            || record.AdjustedExitTime > otherRecord.AdjustedEnterTime && record.AdjustedExitTime < otherRecord.AdjustedExitTime)
            && !otherRecord.LessThanFiveMinutes());
    }
}
