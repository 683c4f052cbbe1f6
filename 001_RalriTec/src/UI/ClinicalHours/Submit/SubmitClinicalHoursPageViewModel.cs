/*
 * Backs a page that lists the signed-in user's timesheet entries for a chosen date range. The
 * manager's result is cached in _allUserTimesheetsModels, and the bound UserTimesheetsModels is
 * always rebuilt from that cache. Changing the date range fetches again from the server; changing
 * the activity filter only filters the cache again through FilterUserTimesheets. Delete mode opens
 * a popup whose callbacks select, deselect, delete or exit. Deletions drop rows locally at once
 * and hand a restore action and the server call to UndoPopup. A sample Events collection feeds the
 * calendar mode, which IsListMode switches.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Services;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Data.Login.Manager;
using RalriTec.UI.ClinicalHours.Delete;
using RalriTec.UI.ClinicalHours.FilterPages;
using RalriTec.UI.ClinicalHours.Violations;
using Syncfusion.Maui.ListView;
using UI.Components.Models;
using Mopups.PreBaked.Interfaces;
using PopUp = RalriTec.UI.ClinicalHours.Delete.DeleteUserTimesheetsPopup;
using PopUpViewModel = RalriTec.UI.ClinicalHours.Delete.DeleteUserTimesheetsPopupViewModel;


namespace RalriTec.UI.ClinicalHours.Submit;

public class SubmitClinicalHoursPageViewModel : BaseViewModel
{
    /// <summary>
    /// Only InitializeAsync applies this range; later ranges come from the date popup.
    /// </summary>
    private const DateRangeType DefaultDateRangeValue = DateRangeType.LastFourWeeks;

    private readonly IUserTimesheetManager _userTimesheetManager;
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly IPreBakedMopupService _mopupService;
    
    private UserTimesheetEntity _selectedUserTimesheet;
    
    private ActivityFilterModel _activityFilterValue;
    private DateRangeModel _dateFilterValue;
    private string _dateFilterDisplayName;
    
    private bool _isActivityFilterActive;
    
    /// <summary>
    /// Holds what the list shows after the activity filter; deletions also replace it with a new
    /// collection.
    /// </summary>
    private ObservableCollection<UserTimesheetEntity> _userTimesheetsModels;
    /// <summary>
    /// The unfiltered server result for the current date range, so clearing a filter needs no
    /// fetch. It stays null until a load succeeds, and OnViewAppearing tests that.
    /// </summary>
    private List<UserTimesheetEntity> _allUserTimesheetsModels;
    
    private bool _isDeleteMode;
    private bool _isLoading;
    private bool _isListMode;

    public SubmitClinicalHoursPageViewModel(IUserTimesheetManager userTimesheetManager,
        IAuthenticatorManager authenticatorManager,
        IPreBakedMopupService mopupService)
    {
        _userTimesheetManager = userTimesheetManager;
        _authenticatorManager = authenticatorManager;
        _mopupService = mopupService;

        // Two fixed sample entries, dated from the current time, shown in calendar mode; they are
        // unrelated to the timesheet list.
        Events = new ObservableCollection<BaseDragNDropModel>
        {
            new BasicEventModel
            {
                Title = "Basic event",
                StartDate = DateTime.Now.AddHours(-2)
            },
            new CriticalEventModel
            {
                Title = "Critical event",
                StartDate = DateTime.Now.AddDays(1).AddHours(-5)
            }
        };

        LoadEventsCommand = new Command<DateTime[]>(ExecuteLoadEventsCommand);
        // List mode is the default; the two commands below only flip this flag.
        IsListMode = true;    
        ListModeCommand = new RelayCommand(() => IsListMode = true);
        CalendarModeCommand = new RelayCommand(() => IsListMode = false);  
        
        OpenViolationsPageCommand = new AsyncRelayCommand(OpenViolationsPageAsync);
        DateFilterTappedCommand = new AsyncRelayCommand(DateFilterTapped);
        DeleteTappedCommand = new RelayCommand(DeleteTapped);
        ActivitiesFilterTappedCommand = new AsyncRelayCommand(ActivitiesFilterTapped);
        ItemClickedCommand = new AsyncRelayCommand<ItemSelectionChangedEventArgs>(OnItemClicked);
        DeleteSingleItemCommand = new RelayCommand<UserTimesheetEntity>(DoDeleteSingleItem);
    }
    
    public IRelayCommand ListModeCommand { get; }
    public IRelayCommand CalendarModeCommand { get; }
    public IAsyncRelayCommand OpenViolationsPageCommand { get; }
    public IAsyncRelayCommand DateFilterTappedCommand { get; }
    public IRelayCommand DeleteTappedCommand { get; }
    public IAsyncRelayCommand ActivitiesFilterTappedCommand { get; }
    public IAsyncRelayCommand<ItemSelectionChangedEventArgs> ItemClickedCommand { get; }
    public IRelayCommand<UserTimesheetEntity> DeleteSingleItemCommand { get; }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public bool IsListMode
    {
        get => _isListMode;
        set => SetProperty(ref _isListMode, value);
    }
    
    public ObservableCollection<BaseDragNDropModel> Events { get; }
    public ICommand LoadEventsCommand { get; }
    
    public ObservableCollection<UserTimesheetEntity> UserTimesheetsModels
    {
        get => _userTimesheetsModels;
        set => SetProperty(ref _userTimesheetsModels, value);
    }
    
    public UserTimesheetEntity SelectedUserTimesheet
    {
        get => _selectedUserTimesheet;
        set => SetProperty(ref _selectedUserTimesheet, value);
    }
    
    public bool IsActivityFilterActive
    {
        get => _isActivityFilterActive;
        set => SetProperty(ref _isActivityFilterActive, value);
    }

    public bool IsDeleteMode
    {
        get => _isDeleteMode;
        set => SetProperty(ref _isDeleteMode, value);
    }

    private DateRangeModel DateFilterValue
    {
        get => _dateFilterValue;
        // Private and not itself notified; the setter copies the range's DisplayName into the
        // bindable DateFilterDisplayName, so the value must be non-null.
        set
        {
            _dateFilterValue = value;
            DateFilterDisplayName = _dateFilterValue.DisplayName;
        }
    }
    
    private ActivityFilterModel ActivityFilterValue
    {
        get => _activityFilterValue;
        // Replacing the filter recomputes IsActivityFilterActive, so any non-default filter marks
        // the activity filter as active.
        set
        {
            _activityFilterValue = value;
            IsActivityFilterActive = !_activityFilterValue.IsDefault;
        }
    }
    
    public string DateFilterDisplayName
    {
        get => _dateFilterDisplayName;
        set => SetProperty(ref _dateFilterDisplayName, value);
    }

    public override async Task InitializeAsync()
    {
        try
        {
            IsLoading = true;
            
            // Both filters must be set before the fetch: the query reads DateFilterValue's dates,
            // and FilterUserTimesheets later reads ActivityFilterValue.
            DateFilterValue = new DateRangeModel(DefaultDateRangeValue);
            ActivityFilterValue = new ActivityFilterModel();
            
            var models = await _userTimesheetManager.GetUserTimesheetsAsync(_authenticatorManager.Username, DateFilterValue.FromDate, DateFilterValue.ToDate);
            // The default activity filter shows every row, so the result is shown as is. The
            // spread copy keeps later changes to the shown list away from the cache.
            UserTimesheetsModels = new ObservableCollection<UserTimesheetEntity>(models);
            _allUserTimesheetsModels = [..models];
        }
        catch (Exception ex)
        {
            // On failure the cache stays null, so OnViewAppearing does nothing until a later load
            // succeeds.
            LogService.LogError($"{nameof(SubmitClinicalHoursPageViewModel)} failed to {nameof(InitializeAsync)} ex: {ex}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    // Shown again (from the menu, or after a page on top closed): the list shows the server's current rows, or is kept when
    // they can't be fetched.
    public override async void OnViewAppearing()
    {
        // FilterUserTimesheets enumerates the cache, so a refresh is only tried after a first load
        // has filled it.
        if (_allUserTimesheetsModels != null)
        {
            try
            {
                await LoadUserTimesheetsAsync();
            }
            catch (Exception ex)
            {
                LogService.LogError($"{nameof(SubmitClinicalHoursPageViewModel)} failed to {nameof(LoadUserTimesheetsAsync)} ex: {ex}");
            }
        }
    }

    private void ExecuteLoadEventsCommand(DateTime[] dates)
    {
        // Null or empty input adds nothing. Each date other than today adds one event, and repeat
        // calls add duplicates; for example, [today, tomorrow] adds only "Event <tomorrow>".
        if (dates != null && dates.Any())
        {
            foreach (var date in dates)
            {
                if (date.Date != DateTime.Today)
                {
                    Events.Add(new BasicEventModel
                    {
                        Title = "Event " + date.ToShortDateString(),
                        StartDate = date
                    });
                }
            }
        }
    }

    private async Task OpenViolationsPageAsync()
    {
        await NavigationService.NavigateToViolationsPageAsync(new ViolationListNavigationArgs());
    }

    private async Task DateFilterTapped()
    {
        // The date range changes the server query, so the rows are fetched again rather than
        // filtered locally.
        DateFilterValue = await _mopupService.PushAsync<ChangeDateRangePopupPageViewModel, ChangeDateRangePopupPage, DateRangeModel>(new ChangeDateRangePopupPageViewModel(_mopupService, DateFilterValue));
        await LoadUserTimesheetsAsync();
    }

    private async Task LoadUserTimesheetsAsync()
    {
        var models = await _userTimesheetManager.GetUserTimesheetsAsync(_authenticatorManager.Username, DateFilterValue.FromDate, DateFilterValue.ToDate);
        _allUserTimesheetsModels = [..models];
        FilterUserTimesheets();
    }

    private async Task ActivitiesFilterTapped()
    {
        // A null result from the filter page keeps the previous filter. Only a local filter pass
        // follows, with no fetch.
        ActivityFilterValue = await NavigationService.NavigateToActivitiesFilterPageAsync(ActivityFilterValue) ?? ActivityFilterValue;
        FilterUserTimesheets();
    }

    private void FilterUserTimesheets()
    {
        // The filters stack as Where clauses over the cache. For example, IsMyQuickPass with
        // AllLocationId and checked ids {3} keeps rows whose IsMyQuickPass is true and whose
        // ActivityId is 3.
        var data = _allUserTimesheetsModels.AsEnumerable();
        
        if (ActivityFilterValue.IsMyQuickPass)
        {
            // A specific location narrows rows by LocationId; the all-locations value keeps rows
            // flagged IsMyQuickPass instead.
            if (ActivityFilterValue.LocationId != ActivityFilterModel.AllLocationId)
            {
                data = data.Where(ut => ut.LocationId == ActivityFilterValue.LocationId);
            }
            else
            {
                data = data.Where(ut => ut.IsMyQuickPass);
            }
        }

        if (!ActivityFilterValue.CheckedActivitiesIds.IsEmpty())
        {
            var checkedActivitiesIds = ActivityFilterValue.CheckedActivitiesIds;
            data = data.Where(ut => checkedActivitiesIds.Contains(ut.ActivityId));
        }
        
        // The lazy query is run here, and a new collection is assigned so the binding sees the
        // change.
        UserTimesheetsModels = new ObservableCollection<UserTimesheetEntity>(data);
    }

    private void DeleteTapped()
    {
        // Leaving delete mode clears every check mark before the popup is removed.
        if (IsDeleteMode)
        {
            DeselectUserTimesheets();
            IsDeleteMode = false;
            HideDeletePopup();
        }
        else
        {
            IsDeleteMode = true;
            ShowDeletePopup();
        }
    }

    private void ShowDeletePopup()
    {
        var viewModel = new PopUpViewModel(_mopupService,
            DeleteUserTimesheets,
            SelectAllUserTimesheets,
            DeselectUserTimesheets,
            ExitDeleteMode);
        
        // Not awaited, and the popup's result is unused; the callbacks passed above do the work.
        _mopupService.PushAsync<PopUpViewModel, PopUp, bool>(viewModel);
    }

    private void ExitDeleteMode()
    {
        DeselectUserTimesheets();
        IsDeleteMode = false;
    }

    private Task DeleteUserTimesheets()
    {
        // Checked rows must be captured first, because ExitDeleteMode clears IsChecked on every
        // shown row; with the order reversed, nothing would be deleted.
        var checkedUserTimesheets = UserTimesheetsModels.Where(ut => ut.IsChecked).ToList();

        ExitDeleteMode();
        HideDeletePopup();
        DeleteWithUndo(checkedUserTimesheets);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes locally at once and hands the server call to UndoPopup. For example, 10 shown and 2
    /// deleted leaves 8 shown and the message "2 Activities Deleted". Undo puts back both the shown
    /// list and the cache as they stood before this call.
    /// </summary>
    private void DeleteWithUndo(List<UserTimesheetEntity> userTimesheets)
    {
        var shownUserTimesheets = UserTimesheetsModels.ToList();
        // A reference to the pre-delete cache; it stays intact because the cache is later replaced
        // with a new list, not changed in place.
        var allUserTimesheets = _allUserTimesheetsModels;

        void Undo()
        {
            UserTimesheetsModels = new ObservableCollection<UserTimesheetEntity>(shownUserTimesheets);
            _allUserTimesheetsModels = allUserTimesheets;
        }

        Task Execute()
        {
            // Only the ids are sent, taken from the rows that were captured when the delete began.
            return _userTimesheetManager.DeleteUserTimesheetsAsync(userTimesheets.Select(ut => ut.UserTimesheetId).ToArray());
        }

        UserTimesheetsModels = new ObservableCollection<UserTimesheetEntity>(shownUserTimesheets.Except(userTimesheets));
        _allUserTimesheetsModels = allUserTimesheets.Except(userTimesheets).ToList();
        UndoPopup.Show($"{userTimesheets.Count} Activities Deleted", Undo, Execute, 5000);
    }

    private void HideDeletePopup()
    {
        // Not awaited; it removes the delete popup that ShowDeletePopup pushed.
        _mopupService.PopAsync<PopUp>();
    }

    private void SelectAllUserTimesheets()
    {
        // Only the rows currently shown are marked, so rows hidden by the activity filter are
        // never deleted. IsChecked is the flag DeleteUserTimesheets reads.
        foreach (var ut in UserTimesheetsModels)
        {
            ut.IsSelected = true;
            ut.IsChecked = true;
        }
    }

    private void DeselectUserTimesheets()
    {
        foreach (var ut in UserTimesheetsModels)
        {
            ut.IsSelected = false;
            ut.IsChecked = false;
        }
    }

    private async Task OnItemClicked(ItemSelectionChangedEventArgs? arg)
    {
        var selectedItem = GetSelectedItem(arg);
        if (selectedItem == null)
        {
            return;
        }

        // In delete mode a tap toggles the row's check; otherwise the row opens for editing, and
        // the list is fetched again only when that page returns true.
        if (IsDeleteMode)
        {
            selectedItem.IsChecked = !selectedItem.IsChecked;
            selectedItem.IsSelected = !selectedItem.IsSelected;
        }
        else if (await NavigationService.NavigateToEditActivityPageAsync(selectedItem))
        {
            await LoadUserTimesheetsAsync();
        }
    }

    private UserTimesheetEntity GetSelectedItem(ItemSelectionChangedEventArgs? arg)
    {
        if (arg == null)
        {
            return null;
        }

        // The side with more items holds the tapped row, and Except drops any overlap. Added [B]
        // with Removed [] gives B; Added [] with Removed [A] gives A; Added [B] with Removed [A]
        // ties, so A is taken from RemovedItems. A row that is not a UserTimesheetEntity gives
        // null.
        return arg.AddedItems.Count > arg.RemovedItems.Count
            ? arg.AddedItems.Except(arg.RemovedItems).FirstOrDefault() as UserTimesheetEntity
            : arg.RemovedItems.Except(arg.AddedItems).FirstOrDefault() as UserTimesheetEntity;
    }

    private void DoDeleteSingleItem(UserTimesheetEntity entity)
    {
        // Takes the same undoable path as a bulk delete, without entering delete mode.
        DeleteWithUndo([entity]);
    }
}
