/*
 * Popup page for choosing an activity type. OpenAsync builds a view model from the given
 * activities and current selection, pushes this page through the pre-baked popup service and
 * returns that call's task, typed for the chosen activity.
 */
using CommunityToolkit.Mvvm.Input;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using RalriTec.Common.Data.Helpers;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.UI.Geofencing.EditRecord.ChangeActivity;

public partial class ChangeGeofencingActivityPopup : PopupPage, IGenericViewModel<ChangeGeofencingActivityPopupViewModel>
{
    public ChangeGeofencingActivityPopup()
    {
        InitializeComponent();
        // Runs after load, once the binding context is in place, so the collection view highlights
        // the view model's initial selection.
        Loaded += (sender, args) => CollectionView.SelectedItem = GetViewModel().SelectedActivity;
    }

    public static Task<ActivityTypeEntity?> OpenAsync(ActivityTypeEntity[] activities, ActivityTypeEntity? selectedActivity)
    {
        var vm = new ChangeGeofencingActivityPopupViewModel(activities, selectedActivity);
        return ServiceHelper.GetService<IPreBakedMopupService>().PushAsync<ChangeGeofencingActivityPopupViewModel, ChangeGeofencingActivityPopup, ActivityTypeEntity>(vm);
    }

    public void SetViewModel(ChangeGeofencingActivityPopupViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    public ChangeGeofencingActivityPopupViewModel GetViewModel()
    {
        // Returns null when the binding context is not this view model type.
        return BindingContext as ChangeGeofencingActivityPopupViewModel;
    }
}
