/*
 * View model that wraps a stored GeofenceRecordEntity for display and editing. The constructor
 * copies the entity's adjusted times and matching activity into observable properties, and edits
 * change only these copies. The region supplies the name and the activity list. Derived properties
 * build the date, the day span, the duration text and two checks: overlap with other records,
 * which counts only while the entity has no RemoteId, and a duration over 28 hours. The two checks
 * feed ViolationStatus and ViolationsCount. The edit and delete commands call delegates supplied
 * by the owner.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.Data.Extensions;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Resources.Languages;

namespace RalriTec.Data.Geofence.Manager.Entity;

public class GeofenceRecord : ObservableObject
{
    private readonly GeofenceRegionEntity _region;
    /// <summary>
    /// Records this one overlaps with; the message lists them by name and HH:mm times.
    /// </summary>
    private readonly GeofenceRecord[] _overlappingRecords;
    private ActivityTypeEntity _selectedActivity;
    private DateTime? _enterTime;
    private DateTime? _exitTime;

    public GeofenceRecord(
        GeofenceRegionEntity region,
        GeofenceRecordEntity entity,
        GeofenceRecord[] overlappingRecords,
        Func<GeofenceRecord, Task<bool>> editRecordFunc,
        Action<GeofenceRecord> deleteRecordAction)
    {
        _region = region;
        _overlappingRecords = overlappingRecords;

        Entity = entity;

        // These are copies; nothing in this class writes them back to Entity.
        EnterTime = Entity.AdjustedEnterTime;
        ExitTime = Entity.AdjustedExitTime;
        // SelectedActivity stays null when the region has no activities or none has the entity's
        // ActivityTypeId.
        SelectedActivity = Activities?.FirstOrDefault(activity => activity.Id == Entity.ActivityTypeId);

        // Each command passes this record to its delegate; the two-argument constructor and Copy
        // supply no delegates.
        EditRecordCommand = new AsyncRelayCommand(() => editRecordFunc(this));
        DeleteRecordCommand = new RelayCommand(() => deleteRecordAction(this));
    }

    /// <summary>
    /// Builds a record with no overlaps and no command delegates.
    /// </summary>
    public GeofenceRecord(
        GeofenceRegionEntity region,
        GeofenceRecordEntity entity)
        : this(region, entity, Array.Empty<GeofenceRecord>(), default, default)
    {
    }

    public GeofenceRecordEntity Entity { get; }

    public string Name => _region?.Name;

    public ActivityTypeEntity[] Activities => _region?.Activities;

    public ActivityTypeEntity SelectedActivity
    {
        get => _selectedActivity;
        set => SetProperty(ref _selectedActivity, value);
    }

    public DateTime? EnterTime
    {
        get => _enterTime;
        set => SetProperty(ref _enterTime, value);
    }

    public TimeSpan? StartTimeOfDay
    {
        get => EnterTime?.TimeOfDay;
        // Moves EnterTime by the difference in time of day and keeps the date. For example, 08:30
        // set to 09:15 gives +45 min, so the same day at 09:15. A null value makes the lifted
        // arithmetic null, which clears EnterTime.
        set
        {
            if (EnterTime is not null)
            {
                var timeSpan = value - EnterTime.Value.TimeOfDay;
                EnterTime = EnterTime + timeSpan;
                // SetProperty notifies only EnterTime, so the computed Total needs its own
                // notification.
                OnPropertyChanged(nameof(Total));
            }
        }
    }

    public DateTime? ExitTime
    {
        get => _exitTime;
        set => SetProperty(ref _exitTime, value);
    }

    public TimeSpan? EndTimeOfDay
    {
        get => ExitTime?.TimeOfDay;
        // Same shift as StartTimeOfDay, applied to ExitTime.
        set
        {
            if (ExitTime is not null)
            {
                var timeSpan = value - ExitTime.Value.TimeOfDay;
                ExitTime = ExitTime + timeSpan;
                OnPropertyChanged(nameof(Total));
            }
        }
    }

    public UserTimesheetDateModel? Date
    {
        get
        {
            // A date model exists only when both times are known.
            if (EnterTime != null && ExitTime != null)
            {
                return UserTimesheetDateModel.Create(EnterTime.Value, ExitTime.Value);
            }
            return null;
        }
    }

    public string? DaysDiff
    {
        get
        {
            if (EnterTime != null)
            {
                // An open record, with no ExitTime, is measured up to the current time.
                var diff = EnterTime.Value.GetDaysDiff(ExitTime ?? DateTime.Now);
                if (diff > 0)
                {
                    return $" + {diff} d";
                }
            }

            return null;
        }
    }

    public string Total => GetTotal();

    /// <summary>
    /// Overlaps are shown only for records with an empty RemoteId, and only when at least one
    /// overlapping record was passed in.
    /// </summary>
    public bool HasOverlappingRecords =>
        Entity.RemoteId.IsNullOrEmpty() && _overlappingRecords.Length != 0;

    public string ViolationOverlappingRecordsMessage
    {
        get
        {
            if (HasOverlappingRecords)
            {
                // The wording switches between singular and plural on the overlap count, then adds
                // one tab-indented line per record.
                return "This record was not sent to the server due to overlapping with " +
                       (_overlappingRecords.Length == 1 ? "the following record" : "these records") + ":\n" +
                       string.Join("\n",
                           _overlappingRecords.Select(
                               record => $"\t• {record.Name} {record.EnterTime:HH:mm} - {record.ExitTime:HH:mm}")) +
                       "\nPlease, edit the records Start/End time to avoid overlapping.";
            }

            return null;
        }
    }

    /// <summary>
    /// True only for spans strictly over 28 hours: 29 h warns, exactly 28 h does not.
    /// </summary>
    public bool HasDurationWarning =>
        EnterTime != null && ExitTime != null && (ExitTime - EnterTime).Value.TotalHours > 28;

    public string ViolationDurationWarningMessage
    {
        get
        {
            if (HasDurationWarning)
            {
                return
                    $"Your total {SelectedActivity?.Name ?? Name} hours exceeds 28 hours.\nPlease, adjust your hours.";
            }

            return null;
        }
    }

    public ViolationStatus ViolationStatus
    {
        get
        {
            // Overlap takes precedence, so a record with both problems reports NonCompliant.
            if (HasOverlappingRecords)
            {
                return ViolationStatus.NonCompliant;
            }
            if (HasDurationWarning)
            {
                return ViolationStatus.Potential;
            }
            return ViolationStatus.Compliant;
        }
    }

    public int ViolationsCount
    {
        get
        {
            // Counts the same two checks, so the result is 0, 1 or 2.
            var count = 0;
            if (HasOverlappingRecords)
                count++;
            if (HasDurationWarning)
                count++;
            return count;
        }
    }

    public IAsyncRelayCommand EditRecordCommand { get; }

    public IRelayCommand DeleteRecordCommand { get; }

    public GeofenceRecord Copy()
    {
        // The copy shares the same Entity and overlap array, and its times and activity come from
        // the entity rather than from this record's edited properties.
        return new GeofenceRecord(_region, Entity, _overlappingRecords, null, null);
    }

    private string GetTotal()
    {
        if (EnterTime == null)
        {
            return Strings.unable_to_determine;
        }

        // The "not reported" note is added only when ExitTime is set and the span is 5 minutes or
        // less.
        var notReportedWarning = ExitTime.HasValue ? "(<5m, not reported)" : string.Empty;
        var exitTime = ExitTime ?? DateTime.Now;
        var timeSpan = exitTime - EnterTime;
        if (timeSpan != null)
        {
            // Examples: 30 s gives "30 sec."; 3 min gives "03 min." plus the note; 45 min gives
            // "45 min."; 2 h 10 min gives "2 hrs. 10 min.". The mm and ss formats show only that
            // component of the span.
            return timeSpan.Value.TotalMinutes < 1 ? $"{timeSpan:ss} sec. {notReportedWarning}" :
                timeSpan.Value.TotalMinutes <= 5 ? $"{timeSpan:mm} min. {notReportedWarning}" :
                timeSpan.Value.TotalHours < 1 ? $"{timeSpan:mm} min." :
                timeSpan.Value.TotalHours >= 1 ? $"{(int)timeSpan.Value.TotalHours} hrs. {timeSpan:mm} min." : Strings.unable_to_determine;
        }

        return Strings.unable_to_determine;
    }
}
