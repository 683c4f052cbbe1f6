/*
 * Bindable timesheet record that holds raw ids and times, plus activity, rotation and location
 * objects that notify the view when they are attached. The formatted Date is rebuilt from the
 * start and end times on each read. Clone makes a copy that also copies the violations and the
 * nested objects, so edits to the copy leave the original's objects untouched.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class UserTimesheetEntity: ObservableObject
{
    private bool _isChecked;

    public int UserTimesheetId { get; set; }
    public int ActivityId { get; set; }
    public int RotationId { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime EndDateTime { get; set; }
    public bool IsMyQuickPass { get; set; }
    public int? LocationId { get; set; }
    public ViolationShortEntity[]? Violations { get; set; }

    private ActivityEntity? _activity;
    public ActivityEntity? Activity
    {
        get => _activity;
        set => SetProperty(ref _activity, value, nameof(Activity));
    }

    private RotationEntity? _rotation;
    public RotationEntity? Rotation
    {
        get => _rotation;
        set => SetProperty(ref _rotation, value, nameof(Rotation));
    }

    private LocationEntity? _location;
    public LocationEntity? Location
    {
        get => _location;
        set => SetProperty(ref _location, value, nameof(Location));
    }

    /// <summary>
    /// Computed on every access and never stored, so it always reflects the current times, but
    /// setting StartDateTime or EndDateTime raises no change notification for it.
    /// </summary>
    public UserTimesheetDateModel Date => UserTimesheetDateModel.Create(StartDateTime, EndDateTime);

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public UserTimesheetEntity Clone()
    {
        return new UserTimesheetEntity
        {
            UserTimesheetId = UserTimesheetId,
            ActivityId = ActivityId,
            RotationId = RotationId,
            StartDateTime = StartDateTime,
            EndDateTime = EndDateTime,
            IsMyQuickPass = IsMyQuickPass,
            LocationId = LocationId,
            Violations = Violations == null ? null : Violations.Select(v => v?.Clone()).ToArray(),
            Activity = Activity?.Clone(),
            Rotation = Rotation?.Clone(),
            Location = Location?.Clone(),
            IsChecked = IsChecked,
            IsSelected = IsSelected
        };
    }
}
