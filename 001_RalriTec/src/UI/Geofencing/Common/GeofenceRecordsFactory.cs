/*
 * Turns geofence record entities into GeofenceRecord objects by pairing each with the region whose
 * Id equals its LocationId and attaching the records it overlaps. Records with no matching region
 * are left out, both from the main sequence and from the overlap lists.
 */
using RalriTec.Data.Geofence.Manager.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriTec.Common.Data.Extensions;

namespace RalriTec.UI.Geofencing.Common
{
    public static class GeofenceRecordsFactory
    {
        /// <summary>
        /// Runs lazily through yield, so the region lookups repeat on every enumeration. Only these
        /// top-level items receive the edit and delete callbacks.
        /// </summary>
        public static IEnumerable<GeofenceRecord> Produce(this List<GeofenceRecordEntity> records,
            List<GeofenceRegionEntity> regions, Func<GeofenceRecord, Task<bool>> editRecordFunc, Action<GeofenceRecord> deleteRecordAction)
        {
            foreach (GeofenceRecordEntity record in records)
            {
                // List.Find returns the first match, so when region Ids repeat, the earliest
                // region wins.
                GeofenceRegionEntity region = regions.Find((GeofenceRegionEntity region) =>
                {
                    return region.Id == record.LocationId;
                });

                if (region != null)
                {
                    yield return new GeofenceRecord(region, record,
                        GetOverlappingRecords(record, records,
                        regions), editRecordFunc, deleteRecordAction);
                }
            }
        }

        private static GeofenceRecord[] GetOverlappingRecords(GeofenceRecordEntity record,
            List<GeofenceRecordEntity> records, List<GeofenceRegionEntity> regions)
        {
            return record.GetOverlappingRecords(records).Select((currentRecord) =>
            {
                GeofenceRegionEntity region = regions.Find((r)=>r.Id == currentRecord.LocationId);

                if(region != null)
                {
                    return new GeofenceRecord(region, currentRecord);
                }

                // Null marks an overlap without a region and is filtered out before ToArray.
                return null;
            }).Where((r)=>r != null).ToArray();
        }
    }
}
