/*
 * Drives editing of one geofence record. Prepare takes the record and its neighbours, and edits go
 * to a copy. The date, time-of-day, duration and next-day properties update each other and write
 * EnterTime and ExitTime back to that copy. Saving is enabled only while the activity or times
 * differ from the original, and checks times against the neighbouring records. Only changed times
 * are stored as adjusted times before the manager update and a true result. Delete returns false
 * and hands the original record to the caller's callback.
 */
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.Data;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.UI;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Resources.Languages;
using RalriTec.UI.ClinicalHours.Edit;
using RalriTec.UI.Geofencing.EditRecord.ChangeActivity;

namespace RalriTec.UI.Geofencing.EditRecord;

public class EditRecordPageViewModel : BaseViewModelWithResult<EditRecordNavigationArgs, bool>
{
    private readonly IGeofencingManager _geofencingManager;
    private GeofenceRecord _record;
    public GeofenceRecord Record
    {
        get => _record;
        private set => SetProperty(ref _record, value);
    }
    
    /// <summary>
    /// The original stays untouched for change detection and deletion, while the neighbours bound
    /// the allowed enter and exit times.
    /// </summary>
    private GeofenceRecord? _originalRecord;
    private GeofenceRecordEntity? _nextRecord;
    private GeofenceRecordEntity? _previousRecord;
    private Action<GeofenceRecord>? _deleteRecordAction;

    /// <summary>
    /// Hold the date part. The public getters pass these with the time-of-day fields to Copy, so
    /// times are edited separately from dates.
    /// </summary>
    private DateTime _startDateTime;
    private DateTime _endDateTime;
    
    private TimeSpan _startTimeOfDay;
    private TimeSpan _endTimeOfDay;
    
    private TimeSpan _duration;
    
    private bool _endsNextDay;
    private bool _endTimeIsValid;
    
    public EditRecordPageViewModel(IGeofencingManager geofencingManager)
    {
        _geofencingManager = geofencingManager;
        SaveChangesCommand = new AsyncRelayCommand(SaveChangesAsync, CanSaveChanges);
        DeleteCommand = new RelayCommand(Delete);
    }

    public bool EndsNextDay
    {
        get => _endsNextDay;
        set
        {
            // SetProperty returns false on an unchanged value, so the end shifts only on a real
            // toggle. Moving the end a whole day changes Duration by 24 h, e.g. a -16 h span from
            // 22:00 to 06:00 becomes 8 h.
            if (!SetProperty(ref _endsNextDay, value)) return;
            
            if (_endsNextDay)
                EndDateTime += new TimeSpan(24, 0, 0);
            else
                EndDateTime -= new TimeSpan(24, 0, 0);
            
            ValidateEndTime();
            CalculateDuration();
        }
    }
    
    public DateTime StartDateTime
    {
        get => _startDateTime.Copy(StartTimeOfDay);
        set
        {
            if (!SetProperty(ref _startDateTime, value)) return;

            // Moving the start date moves the whole interval: exit is start plus the current
            // Duration, so the length is kept.
            Record.EnterTime = StartDateTime;
            Record.ExitTime = Record.EnterTime + Duration;
            EndDateTime = Record.ExitTime.Value;
        }
    }

    public DateTime EndDateTime
    {
        get => _endDateTime.Copy(EndTimeOfDay);
        set => SetProperty(ref _endDateTime, value);
    }
    
    public TimeSpan StartTimeOfDay
    {
        get => _startTimeOfDay;
        set
        {
            if (!SetProperty(ref _startTimeOfDay, value)) return;
            
            ValidateEndTime();
            CalculateDuration();

            // Raised while Record.EnterTime still holds its previous value, which is assigned only
            // on the next line.
            OnPropertyChanged(nameof(IsStartTimeChanged));
            
            Record.EnterTime = StartDateTime;
        }
    }

    public TimeSpan EndTimeOfDay
    {
        get => _endTimeOfDay;

        set
        {
            if(!SetProperty(ref _endTimeOfDay, value)) return;

            ValidateEndTime();
            CalculateDuration();
            
            OnPropertyChanged(nameof(IsEndTimeChanged));
            
            Record.ExitTime = EndDateTime;
        }
    }

    public TimeSpan Duration
    {
        get => _duration;
        
        set
        {
            if (!SetProperty(ref _duration, value)) return;

            // Keeps the start and moves the end. Assigning EndTimeOfDay re-enters
            // CalculateDuration, and the chain stops once SetProperty sees the same Duration.
            _endDateTime = StartDateTime + _duration;
            
            EndTimeOfDay = _endDateTime.TimeOfDay;

            // Written to the field rather than the property so the EndsNextDay setter's 24 h shift
            // does not run. Only the day of month is compared, e.g. 1st vs 2nd gives true.
            _endsNextDay = StartDateTime.Day != EndDateTime.Day;
            OnPropertyChanged(nameof(EndsNextDay));
            OnPropertyChanged(nameof(IsDurationChanged));
            
            Record.EnterTime = StartDateTime;
        }
    }

    public bool EndTimeIsValid
    {
        get => _endTimeIsValid;
        set => SetProperty(ref _endTimeIsValid, value);
    }

    /// <summary>
    /// True when the record has no enter time or it differs from the start built from date and time
    /// of day.
    /// </summary>
    public bool IsStartTimeChanged => Record.EnterTime == null || Record.EnterTime != StartDateTime;
    public bool IsEndTimeChanged => Record.ExitTime != EndDateTime;

    public bool IsDurationChanged => IsStartTimeChanged || IsEndTimeChanged;

    /// <summary>
    /// The popup's result replaces the selection, and dismissing it yields the original activity.
    /// </summary>
    public IAsyncRelayCommand ChangeActivityCommand => new AsyncRelayCommand(ChangeActivityAsync);
    
    public IAsyncRelayCommand SaveChangesCommand { get; }
    
    public IRelayCommand DeleteCommand { get; }

    public IRelayCommand CloseCommand => new RelayCommand(() => SetResult(false));

    public override void Prepare(EditRecordNavigationArgs parameter)
    {
        _originalRecord = parameter.CurrentRecord;
        _previousRecord = parameter.PreviousRecord;
        _nextRecord = parameter.NextRecord;
        _deleteRecordAction = parameter.DeleteRecordAction;
        Record = _originalRecord.Copy();
        // Any edit to the copy re-queries whether saving is allowed.
        Record.PropertyChanged += RecordOnPropertyChanged;

        // Requires EnterTime and ExitTime to be set. Fields are written directly to skip the
        // setters' side effects, and notifications are raised by hand.
        _startTimeOfDay = Record.EnterTime!.Value.TimeOfDay;
        _endTimeOfDay = Record.ExitTime!.Value.TimeOfDay;

        _startDateTime = Record.EnterTime.Value;
        OnPropertyChanged(nameof(StartDateTime));
        _endDateTime = Record.ExitTime.Value;
        OnPropertyChanged(nameof(EndDateTime));
        ValidateEndTime();
        CalculateDuration();
        
        _endsNextDay = StartDateTime.Day != EndDateTime.Day;
        OnPropertyChanged(nameof(EndsNextDay));
    }

    private void RecordOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        SaveChangesCommand.NotifyCanExecuteChanged();
    }

    private bool CanSaveChanges()
    {
        // The save button stays disabled until the activity, enter time or exit time differs from
        // the original.
        return _originalRecord is not null
               && Record is not null
               && (_originalRecord.SelectedActivity != Record.SelectedActivity
                   || _originalRecord.EnterTime != Record.EnterTime
                   || _originalRecord.ExitTime != Record.ExitTime);
    }

    private string? ValidateEnterTime()
    {
        // Touching the previous record's exit is allowed, but overlapping it is not. An enter
        // equal to exit fails the next check.
        if(_previousRecord != null && _previousRecord.AdjustedExitTime > Record.EnterTime)
            return "Enter time cannot be before Exit time of previous event";

        if(Record.EnterTime >= Record.ExitTime)
            return "Enter time cannot be after Exit time";

        return null;
    }

    private string? ValidateExitTime()
    {
        if (_nextRecord != null && _nextRecord.AdjustedEnterTime < Record.ExitTime)
            return "Exit time cannot be before Enter time of next event";

        if (Record.ExitTime != null && Record.ExitTime <= Record.EnterTime)
            return "Exit time cannot be before Enter time";

        return null;
    }

    private async Task ChangeActivityAsync()
    {
        Record.SelectedActivity = await ChangeGeofencingActivityPopup.OpenAsync(Record.Activities, Record.SelectedActivity);
    }
    
    private async Task SaveChangesAsync()
    {
        // Validation runs before the loading indicator, so an invalid edit returns without showing
        // or hiding it.
        if(!IsValid()) return;

        try
        {
            NavigationService.ShowLoading();
            // No selected activity is stored as id 0.
            Record.Entity.ActivityTypeId = Record.SelectedActivity?.Id ?? 0;

            // Only times the user changed overwrite the entity's adjusted times, so untouched ones
            // keep their stored values.
            if(Record.EnterTime != null && (Record.EnterTime != _originalRecord?.EnterTime))
                Record.Entity.AdjustedEnterTime = Record.EnterTime.Value;

            if (Record.ExitTime != null && (Record.ExitTime != _originalRecord?.ExitTime))
                Record.Entity.AdjustedExitTime = Record.ExitTime.Value;

            await _geofencingManager.UpdateRecordAsync(Record.Entity);
            // Reached only after a successful update. On failure the error is logged and shown,
            // and the page stays open.
            SetResult(true);
        }
        catch (Exception e)
        {
            LogService.Log(e);
            NavigationService.ShowError(Strings.error_general);
        }
        finally
        {
            NavigationService.HideLoading();
        }
    }

    private bool IsValid()
    {
        var enterResult = ValidateEnterTime();
        var exitResult = ValidateExitTime();

        // When both checks fail, the two messages are joined with a newline into one error.
        if (enterResult.NotNullNorEmpty() && exitResult.NotNullNorEmpty())
        {
            NavigationService.ShowError(enterResult + "\n" + exitResult);
            return false;
        }

        if(enterResult.NotNullNorEmpty())
        {
            NavigationService.ShowError(enterResult);
            return false;
        }

        if(exitResult.NotNullNorEmpty())
        {
            NavigationService.ShowError(exitResult);
            return false;
        }

        return true;
    }

    private void ValidateEndTime()
    {
        EndTimeIsValid = StartDateTime <= EndDateTime;
    }

    private void CalculateDuration()
    {
        Duration = EndDateTime - StartDateTime;
    }

    private void Delete()
    {
        try
        {
            // The page result is set to false first, then the callback receives the original
            // record, not the edited copy. Exceptions are only logged.
            SetResult(false);
            _deleteRecordAction(_originalRecord);
        }
        catch (Exception e)
        {
            e.Log();
        }
    }
}
