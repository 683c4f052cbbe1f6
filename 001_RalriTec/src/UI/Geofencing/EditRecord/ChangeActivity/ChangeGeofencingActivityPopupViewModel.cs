/*
 * Backs the activity picker. It keeps the list and the selection passed in, and closes the popup
 * through SafeCloseModal with either a newly picked activity or the original one as the result.
 */
using CommunityToolkit.Mvvm.Input;
using Mopups.PreBaked.Interfaces;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.UI.Popup;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.UI.Geofencing.EditRecord.ChangeActivity;

public class ChangeGeofencingActivityPopupViewModel : BasePopupViewModel<ActivityTypeEntity?>
{
    private readonly ActivityTypeEntity? _originallySelectedActivity;

    public ChangeGeofencingActivityPopupViewModel(ActivityTypeEntity[] activities, ActivityTypeEntity? selectedActivity) : base(ServiceHelper.GetService<IPreBakedMopupService>())
    {
        Activities = activities;
        _originallySelectedActivity = selectedActivity;
        SelectedActivity = _originallySelectedActivity;
    }
    
    public ActivityTypeEntity[] Activities { get; private set; }

    public ActivityTypeEntity? SelectedActivity { get; set; }

    public IRelayCommand<ActivityTypeEntity?> SelectActivityCommand => new RelayCommand<ActivityTypeEntity?>(SelectActivity);

    public IRelayCommand CloseCommand => new RelayCommand(Close);

    private void SelectActivity(ActivityTypeEntity? activity)
    {
        // A null pick or the same instance as the original leaves the popup open. The comparison
        // is by reference, so an equal but distinct object counts as a new choice.
        if(activity is null || ReferenceEquals(activity, _originallySelectedActivity)) return;

        SafeCloseModal<ChangeGeofencingActivityPopup>(activity);
    }

    private void Close()
    {
        // Dismissing without a pick returns the original selection, so the caller's assignment
        // keeps its current activity.
        SafeCloseModal<ChangeGeofencingActivityPopup>(_originallySelectedActivity);
    }
}
