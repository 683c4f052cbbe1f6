/*
 * SQLite repository for GeofenceRegionEntity rows, adding nothing to its shared base.
 */
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.Data.Geofence.Cache;

public class GeofenceRegionRepository : SqLiteDbRepositoryBase<GeofenceRegionEntity>
{
}
