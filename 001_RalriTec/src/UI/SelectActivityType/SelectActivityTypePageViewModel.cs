/*
 * Lets the user pick one of a geofence region's activity types and returns its Id as the page
 * result, or -1 to request deletion. Prepare copies the region's activities and name and the
 * record's adjusted enter time into bindable properties. Save can run only once a selection
 * exists.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.UI.SelectActivityType;

public class SelectActivityTypePageViewModel : BaseViewModelWithResult<
    SelectActivityTypeNavigationArgs,
    int>
{
    /// <summary>
    /// Result that Delete returns in place of an activity Id.
    /// </summary>
    public const int DeleteAction = -1;
    private ActivityTypeEntity _selectedActivityType;

    public SelectActivityTypePageViewModel()
    {
        SaveCommand = new RelayCommand(Save, () => SelectedActivityType != null);
        DeleteCommand = new RelayCommand(Delete);
    }

    public IRelayCommand SaveCommand { get; }
    public IRelayCommand DeleteCommand { get; }

    public string Location { get; set; }
    public DateTime Time { get; set; }
    public ActivityTypeEntity SelectedActivityType
    {
        get => _selectedActivityType;
        set
        {
            if (SetProperty(ref _selectedActivityType, value))
            {
                // Save's CanExecute checks for a non-null selection, so its enabled state is
                // refreshed here. SetProperty returns false for an unchanged value, which skips
                // the notification.
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
    }
    
    public ActivityTypeEntity[] ActivityTypes { get; set; }

    public override void Prepare(SelectActivityTypeNavigationArgs parameter)
    {
        ActivityTypes = parameter.GeofenceRegion.Activities;
        Location = parameter.GeofenceRegion.Name;
        Time = parameter.GeofenceRecord.AdjustedEnterTime;
    }

    private void Save()
    {
        SetResult(_selectedActivityType.Id);
    }

    private void Delete()
    {
        SetResult(DeleteAction);
    }
}
