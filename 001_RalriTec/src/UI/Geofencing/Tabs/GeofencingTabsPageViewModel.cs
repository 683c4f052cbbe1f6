/*
 * View model for a two-tab geofencing page: one tab lists the current user's geofence activity
 * records, the other lists that user's regions. FetchRecordsAsync loads both from the
 * repositories, filtered by the signed-in username, and rebuilds Records newest first. Row
 * callbacks route edits to the edit page and deletions through an undo popup. The field _regions
 * is shared between fetching and the locations tab, which copies it into Regions only the first
 * time that tab opens.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Services;
using RalriTec.Common.UI;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.Login.Manager;
using RalriTec.UI.Geofencing.EditRecord;
using RalriTec.UI.Geofencing.Common;
using CommunityToolkit.Mvvm.Input;

namespace RalriTec.UI.Geofencing.Tabs;

public class GeofencingTabsPageViewModel : BaseViewModel
{
    private readonly IRepository<GeofenceRegionEntity> _geofenceRegionRepository;
    private readonly IRepository<GeofenceRecordEntity> _geofenceRecordRepository;
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly IGeofencingManager _geofencingManager;
    private readonly ILocalNotificationsService _localNotificationsService;

    private ObservableCollection<GeofenceRecord> _records;
    private List<GeofenceRegionEntity> _regions;
    private bool _isRefreshing;
    private GeofenceRecord _selectedRecord;

    public IRelayCommand SelectLocationsTabCommand { get; }
    public IRelayCommand SelectEventsTabCommand { get; }
    public IAsyncRelayCommand RefreshEventsCommand { get; }
    public IAsyncRelayCommand<GeofenceRecord> SelectRecordCommand { get; }
    public IAsyncRelayCommand CloseCommand { get; }

    public bool IsEventsTabSelected { get; set; }
    public bool IsLocationsTabSelected { get; set; }
    /// <summary>
    /// Raised while a pull-to-refresh fetch runs; RefreshEventsAsync clears it in a finally block
    /// so a failing fetch still stops the indicator.
    /// </summary>
    public bool IsRefreshing { get { return _isRefreshing; } set { SetProperty(ref _isRefreshing, value); } }
    public List<GeofenceRegionEntity> Regions { get; set; }
    public ObservableCollection<GeofenceRecord> Records { get { return _records; } set { SetProperty(ref _records, value); } }
    public GeofenceRecord SelectedRecord { get { return _selectedRecord; } set { SetProperty(ref _selectedRecord, value); } }

    public GeofencingTabsPageViewModel(IRepository<GeofenceRegionEntity> geofenceRegionRepository,
        IRepository<GeofenceRecordEntity> geofenceRecordRepository,
        IAuthenticatorManager authenticatorManager,
        IGeofencingManager geofencingManager,
        ILocalNotificationsService localNotificationsService)
    {
        _geofenceRegionRepository = geofenceRegionRepository;
        _geofenceRecordRepository = geofenceRecordRepository;
        _authenticatorManager = authenticatorManager;
        _geofencingManager = geofencingManager;
        _localNotificationsService = localNotificationsService;
        SelectLocationsTabCommand = new RelayCommand(SelectLocationsTab);
        SelectEventsTabCommand = new RelayCommand(SelectEventsTab);
        RefreshEventsCommand = new AsyncRelayCommand(RefreshEventsAsync);
        SelectRecordCommand = new AsyncRelayCommand<GeofenceRecord>(SelectRecord);
        CloseCommand = new AsyncRelayCommand(() => Application.Current!.MainPage!.Navigation.PopModalAsync());
        // The events tab is the default, so the first tab switch is what fills Regions for the
        // locations tab.
        IsEventsTabSelected = true;
    }

    public override async Task InitializeAsync()
    {
        await FetchRecordsAsync();
        // Runs after the fetch, so clearing pending local notifications happens only once the
        // records have loaded.
        _localNotificationsService.ClearAll();
    }

    private async Task SelectRecord(GeofenceRecord record)
    {
        if (record == null) return;

        // Clears the selection before editing so the same row can be chosen again afterwards.
        SelectedRecord = null;
        await EditRecordAsync(record);
    }

    private async Task FetchRecordsAsync()
    {
        _regions = await _geofenceRegionRepository.GetAsync(region => region.Username == _authenticatorManager.Username);
        // Produce pairs each record with the regions and hands it EditRecordAsync and DeleteRecord
        // as row callbacks; sorting by EnterTime descending puts the newest record at index 0.
        List<GeofenceRecord> records = (await _geofenceRecordRepository.GetAsync(record => record.Username == _authenticatorManager.Username))
            .Produce(_regions, EditRecordAsync, DeleteRecord).ToList()
            .OrderByDescending(item => item.EnterTime)
            .ToList();
        Records = new ObservableCollection<GeofenceRecord>(records);
    }


    /// <summary>
    /// Always returns true; the list is reloaded only when the edit page reports a change.
    /// </summary>
    private async Task<bool> EditRecordAsync(GeofenceRecord geofenceRecord)
    {
        GeofenceRecord previousRecord = FindPreviousRecord(geofenceRecord);
        GeofenceRecord nextRecord = FindNextRecord(geofenceRecord);
        
        // Because Records is newest first, the "previous" neighbour is the older record at index +
        // 1 and the "next" one is the newer record at index − 1.
        EditRecordNavigationArgs args = new(geofenceRecord, previousRecord?.Entity, nextRecord?.Entity, DeleteRecord);

        if (await NavigationService.NavigateToEditRecordPageWithResult(args))
            await FetchRecordsAsync();

        return true;
    }

    private void DeleteRecord(GeofenceRecord geofenceRecord)
    {
        // The index is captured before removal so the undo callback can put the record back in the
        // same place.
        int index = Records.IndexOf(geofenceRecord);
        Records.Remove(geofenceRecord);
        
        // Removal is only local at first. The second callback deletes the entity through the
        // geofencing manager, reloads via InitializeAsync and then syncs geofence events.
        UndoPopup.Show("Activity Deleted", () => Records.Insert(index, geofenceRecord), async () =>
        {
            await _geofencingManager.DeleteRecord(geofenceRecord.Entity);
            await InitializeAsync();
            await _geofencingManager.SyncGeofenceEventsAsync(false);
            
        }, 5000);
    }

    private GeofenceRecord FindNextRecord(GeofenceRecord geofenceRecord)
    {
        int index = Records.IndexOf(geofenceRecord);
        
        // For the newest record (index 0) there is no newer neighbour, so this returns null.
        return index == 0 ? null : Records[index - 1];
    }

    private GeofenceRecord FindPreviousRecord(GeofenceRecord geofenceRecord)
    {
        int index = Records.IndexOf(geofenceRecord);
        
        // With 3 records, the record at index 2 gives 2 + 1 >= 3, so the oldest record has no
        // previous neighbour.
        return index + 1 >= Records.Count ? null : Records[index + 1];
    }

    private void SelectTab(bool selectLocations)
    {
        IsLocationsTabSelected = selectLocations;
        IsEventsTabSelected = !selectLocations;
        
        // The events tab refetches without awaiting. Regions is copied from _regions only while it
        // is still null, so later fetches do not refresh the locations tab.
        if (IsEventsTabSelected)
            _ = FetchRecordsAsync();
        else if (Regions == null)
        {
            Regions = _regions;
            OnPropertyChanged(nameof(Regions));
        }
        
        // Both tab flags are plain auto-properties, so change notification is raised here by hand.
        OnPropertyChanged(nameof(IsEventsTabSelected));
        OnPropertyChanged(nameof(IsLocationsTabSelected));
    }

    private async Task RefreshEventsAsync()
    {
        try
        {
            IsRefreshing = true;
            await FetchRecordsAsync();
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    private void SelectLocationsTab()
    {
        SelectTab(true);
    }

    private void SelectEventsTab()
    {
        SelectTab(false);
    }
}
