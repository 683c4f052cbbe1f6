/*
 * Edits one timesheet entry by keeping start and end as a date plus a separate time of day. It
 * keeps the end, the duration and the ends-next-day flag consistent whenever any of them changes.
 * Prepare must run first. It creates an editable copy and a baseline for the changed flags. Save
 * and Delete go through the timesheet manager and end with true when the entry was updated or
 * removed.
 */
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using Mopups.Pages;
using Mopups.Services;
using Mopups.PreBaked.Interfaces;
using CommunityToolkit.Mvvm.Input;
using RalriTec.UI.ClinicalHours.Edit;
using RalriTec.Resources.Languages;

namespace RalriTec.UI.ClinicalHours.Edit;

public static class DateTimeEx
{
    /// <summary>
    /// Keeps the date of dateTime and takes hours, minutes, seconds and milliseconds from timeSpan.
    /// The days of timeSpan are dropped, and Kind becomes Unspecified. Example: any day at 08:00
    /// copied with 17:30 gives that same day at 17:30.
    /// </summary>
    public static DateTime Copy(this DateTime dateTime, TimeSpan timeSpan)
    {
        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
    }
}
public partial class EditUserTimesheetPageViewModel : BaseViewModelWithResult<UserTimesheetEntity, bool>
{
    private readonly IPreBakedMopupService _mopupService;
    private readonly IUserTimesheetManager _userTimesheetManager;

    private bool _showMyQuickPassTooltip;
    private bool _showEndsNextDayTooltip;

    private bool _endTimeIsValid;
    private bool _endsNextDay;

    /// <summary>
    /// The getters use only the date part of these fields. The time of day comes from
    /// _startTimeOfDay and _endTimeOfDay.
    /// </summary>
    private DateTime _startDateTime;
    private DateTime _endDateTime;

    private TimeSpan _startTimeOfDay;
    private TimeSpan _endTimeOfDay;
    private TimeSpan _duration;

    public EditUserTimesheetPageViewModel(IPreBakedMopupService mopupService, IUserTimesheetManager userTimesheetManager)
    {
        _mopupService = mopupService;
        _userTimesheetManager = userTimesheetManager;

        ShowMyQuickPassTooltipCommand = new RelayCommand(() => ShowMyQuickPassTooltip = !ShowMyQuickPassTooltip);
        ShowEndsNextDayTooltipCommand = new RelayCommand(() => ShowEndsNextDayTooltip = !ShowEndsNextDayTooltip);

        CloseCommand = new RelayCommand(DoClose);
        SaveCommand = new AsyncRelayCommand(Save);
        DeleteCommand = new AsyncRelayCommand(Delete);

        ChangeActivityCommand = new AsyncRelayCommand(ChangeActivity);
        ChangeRotationCommand = new AsyncRelayCommand(ChangeRotation);
    }

    public UserTimesheetEntity UserTimesheet { get; private set; }
    public UserTimesheetEntity OriginalUserTimesheet { get; private set; }

    public bool EndsNextDay
    {
        get => _endsNextDay;
        set
        {
            // The one-day shift runs only when the flag actually changes, so setting the same
            // value twice does not move the end by two days.
            if (SetProperty(ref _endsNextDay, value))
            {
                if (_endsNextDay)
                {
                    EndDateTime += TimeSpan.FromDays(1);
                }
                else
                {
                    EndDateTime -= TimeSpan.FromDays(1);
                }

                ValidateEndTime();
                CalculateDuration();
            }
        }
    }

    public DateTime StartDateTime
    {
        get => _startDateTime.Copy(StartTimeOfDay);
        set
        {
            // Moves the end by as many days as the start's date moves, which keeps their day
            // offset. For example, moving the start from day 10 to day 12 moves an end on day 11
            // to day 13.
            _endDateTime += value.Date - _startDateTime.Date;
            SetProperty(ref _startDateTime, value);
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
            if (SetProperty(ref _startTimeOfDay, value))
            {
                ValidateEndTime();

                CalculateDuration();

                OnPropertyChanged(nameof(IsStartTimeChanged));
            }
        }
    }
    public TimeSpan EndTimeOfDay
    {
        get => _endTimeOfDay;
        set
        {
            if (SetProperty(ref _endTimeOfDay, value))
            {
                ValidateEndTime();

                CalculateDuration();

                OnPropertyChanged(nameof(IsEndTimeChanged));
            }
        }
    }

    public TimeSpan Duration
    {
        get => _duration;
        set
        {
            if (SetProperty(ref _duration, value))
            {
                // The end is rebuilt from start plus duration. Setting EndTimeOfDay then
                // recomputes Duration, which equals the value just set, so SetProperty stops the
                // recursion.
                _endDateTime = StartDateTime + _duration;
                EndTimeOfDay = _endDateTime.TimeOfDay;

                // Writes the backing field so that the EndsNextDay setter's one-day shift does not
                // run. Example: a start at 22:00 plus 3 hours gives 01:00 on a different day, so
                // the flag becomes true.
                _endsNextDay = StartDateTime.Day != EndDateTime.Day;
                OnPropertyChanged(nameof(EndsNextDay));

                OnPropertyChanged(nameof(IsDurationChanged));
            }
        }
    }

    public bool ShowMyQuickPassTooltip
    {
        get => _showMyQuickPassTooltip;
        set => SetProperty(ref _showMyQuickPassTooltip, value);
    }
    public bool ShowEndsNextDayTooltip
    {
        get => _showEndsNextDayTooltip;
        set => SetProperty(ref _showEndsNextDayTooltip, value);
    }

    public bool EndTimeIsValid
    {
        get => _endTimeIsValid;
        set => SetProperty(ref _endTimeIsValid, value);
    }

    /// <summary>
    /// Compares the composed start date and time against the untouched baseline.
    /// </summary>
    public bool IsStartTimeChanged
    {
        get => OriginalUserTimesheet.StartDateTime != StartDateTime;
    }
    public bool IsEndTimeChanged
    {
        get => OriginalUserTimesheet.EndDateTime != EndDateTime;
    }

    public bool IsDurationChanged
    {
        get => IsStartTimeChanged || IsEndTimeChanged;
    }

    public IRelayCommand ShowMyQuickPassTooltipCommand { get; }
    public IRelayCommand ShowEndsNextDayTooltipCommand { get; }

    public IRelayCommand CloseCommand { get; }
    public IAsyncRelayCommand SaveCommand { get; }
    public IAsyncRelayCommand DeleteCommand { get; }

    public IAsyncRelayCommand ChangeActivityCommand { get; }
    public IAsyncRelayCommand ChangeRotationCommand { get; }

    /// <summary>
    /// UserTimesheet is the copy that gets edited and saved. OriginalUserTimesheet is the baseline
    /// for the changed flags.
    /// </summary>
    public override void Prepare(UserTimesheetEntity parameter)
    {
        UserTimesheet = parameter.Clone();
        OriginalUserTimesheet = parameter.Clone();

        //No triger properties
        _startTimeOfDay = UserTimesheet.StartDateTime.TimeOfDay;
        _endTimeOfDay = UserTimesheet.EndDateTime.TimeOfDay;
        // StartDateTime must be set before EndDateTime. Its setter shifts _endDateTime by the
        // start's date change, and the EndDateTime assignment then overwrites that shift.
        StartDateTime = UserTimesheet.StartDateTime;
        EndDateTime = UserTimesheet.EndDateTime;

        //Calculate
        ValidateEndTime();
        CalculateDuration();

        // If CalculateDuration already set _endsNextDay through the Duration setter, SetProperty
        // sees no change here and no extra day is added.
        if (StartDateTime.Day != EndDateTime.Day)
        {
            EndsNextDay = true;
        }
    }

    private async Task ChangeActivity()
    {
        var activity = await _mopupService.PushAsync<ChangeActivityPopupPageViewModel, ChangeActivityPopupPage, ActivityEntity>(
            new ChangeActivityPopupPageViewModel(_mopupService, UserTimesheet.ActivityId)
        );

        // A null result means the popup closed without a choice, so the current activity stays.
        if (activity is not null)
        {
            UserTimesheet.Activity = activity;
            UserTimesheet.ActivityId = activity.ActivityId;
        }
    }

    private async Task ChangeRotation()
    {
        var rotation = await _mopupService.PushAsync<ChangeRotationPopupPageViewModel, ChangeRotationPopupPage, RotationEntity>(
            new ChangeRotationPopupPageViewModel(_mopupService, UserTimesheet.RotationId)
        );

        if (rotation is not null)
        {
            UserTimesheet.Rotation = rotation;
            UserTimesheet.RotationId = rotation.RotationId;
        }
    }

    private void DoClose()
    {
        SetResult(false);
    }

    private async Task Save()
    {
        // The composed date and time values are written into the copy only now, just before it is
        // sent.
        UserTimesheet.StartDateTime = StartDateTime;
        UserTimesheet.EndDateTime = EndDateTime;

        // A null reply from the manager counts as failure. The page then stays open and shows a
        // generic error.
        if (await _userTimesheetManager.UpdateUserTimesheetAsync(UserTimesheet) != null)
        {
            SetResult(true);
        }
        else
        {
            NavigationService.ShowError(Strings.error_general);
        }
    }

    private async Task Delete()
    {
        if (await _userTimesheetManager.DeleteUserTimesheetsAsync(UserTimesheet.UserTimesheetId))
        {
            SetResult(true);
        }
        else
        {
            NavigationService.ShowError(Strings.error_general);
        }
    }

    private void ValidateEndTime()
    {
        // An end equal to the start counts as valid.
        EndTimeIsValid = StartDateTime <= EndDateTime;
    }

    private void CalculateDuration()
    {
        // The duration is negative when the end is before the start, and EndTimeIsValid is then
        // false.
        Duration = EndDateTime - StartDateTime;
    }
}
