/*
 * Carries what the record editor needs: the record being edited, the entities before and after it
 * (either may be null) and a callback the editor can invoke to delete the record.
 */
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.UI.Geofencing.EditRecord;

public class EditRecordNavigationArgs
{
    public EditRecordNavigationArgs(GeofenceRecord currentRecord,  GeofenceRecordEntity previousRecord, GeofenceRecordEntity nextRecord,  Action<GeofenceRecord> deleteRecordAction)
    {
        CurrentRecord      = currentRecord;
        PreviousRecord     = previousRecord;
        NextRecord         = nextRecord;
        DeleteRecordAction = deleteRecordAction;
    }

    public GeofenceRecord        CurrentRecord      { get; }
    public GeofenceRecordEntity? PreviousRecord     { get; }
    public GeofenceRecordEntity? NextRecord         { get; }
    public Action<GeofenceRecord> DeleteRecordAction { get; }
}
