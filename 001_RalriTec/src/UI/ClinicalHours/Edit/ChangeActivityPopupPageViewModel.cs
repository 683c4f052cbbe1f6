/*
 * Runs a popup where the user picks one activity from a list, starting with the activity whose id
 * was passed in. The constructor stores that id and starts loading the list in the background.
 * Once the list is loaded, the matching entry is marked as selected. Tapping an entry moves the
 * selection flag to it and closes the popup with that entity. Closing without a choice returns the
 * entity that matches the starting id.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using RalriTec.Common;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.UI.Popup;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.UI.ClinicalHours.Edit;

public class ChangeActivityPopupPageViewModel : BasePopupViewModel<ActivityEntity>
{
    private readonly IActivityManager _activityManager;

    private int _activityId;

    private ActivityEntity _selectedActivity;

    private ObservableCollection<ActivityEntity> _activities;
    
    /// <summary>
    /// Passes zero for both size requests; what that means is decided by the base class.
    /// </summary>
    public ChangeActivityPopupPageViewModel(IPreBakedMopupService popupService, int activityId) : this(
        popupService, activityId, 0, 0)
    {
    }

    public ChangeActivityPopupPageViewModel(IPreBakedMopupService popupService, int activityId, int heightRequest,
        int widthRequest) : base(popupService, heightRequest, widthRequest)
    {
        _activityManager = ServiceHelper.GetService<IActivityManager>();
        
        CloseCommand = new RelayCommand(DoClose);
        ActivitySelectedCommand = new RelayCommand<ActivityEntity>(OnActivitySelected);

        _activityId = activityId;
        
        // Runs without being awaited, so Activities stays null until Init finishes.
        Task.Run(Init);
    }

    public IRelayCommand CloseCommand { get; }

    public IRelayCommand<ActivityEntity> ActivitySelectedCommand { get; }

    public ActivityEntity SelectedActivity
    {
        get => _selectedActivity;
        set => SetProperty(ref _selectedActivity, value);
    }
    public ObservableCollection<ActivityEntity> Activities
    {
        get => _activities;
        set => SetProperty(ref _activities, value);
    }

    private async Task Init()
    {
        var list = await _activityManager.GetActivityEntitiesAsync();
        Activities = new ObservableCollection<ActivityEntity>(list);
        var activity = GetActivity(_activityId);
        if (activity != null)
        {
            activity.IsSelected = true;
        }
    }

    private void DoClose()
    {
        // Returns the activity that matches the starting id, so the caller gets its original value
        // back; this is null if the list hasn't loaded yet or the id has no match.
        SafeCloseModal<ChangeActivityPopupPage>(GetActivity(_activityId));
    }

    private void OnActivitySelected(ActivityEntity entity)
    {
        if (entity == null) return;

        // Clears every earlier flag, so only the chosen entity is left selected.
        foreach (var activity in Activities.Where(r => r.IsSelected))
        {
            activity.IsSelected = false;
        }
        entity.IsSelected = true;
        SafeCloseModal<ChangeActivityPopupPage>(entity);
    }


    
    private ActivityEntity GetActivity(int activityId)
    {
        // The null-conditional returns null while the list is still loading, instead of throwing.
        return Activities?.FirstOrDefault(r=>r.ActivityId == activityId);
    }
}
