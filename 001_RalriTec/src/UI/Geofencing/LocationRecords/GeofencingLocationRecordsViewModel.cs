/*
 * Backs a page that lists the current user's geofence records for one location. When Shell
 * navigation assigns Location, the view model loads the user's record entities from the repository
 * on a background task and keeps them in memory. It then builds Records from the entities that
 * match the location, newest entry first. Editing opens the edit page with the record's
 * neighbouring entities and refilters if the page returns true. Deleting removes the item at once
 * and shows an undo popup; its other callback deletes the entity, reloads and syncs.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.Login.Manager;
using RalriTec.UI.Geofencing.Common;
using RalriTec.UI.Geofencing.EditRecord;

namespace RalriTec.UI.Geofencing.LocationRecords;

// PROPS: Location
[QueryProperty(nameof(Location), nameof(Location))]
public partial class GeofencingLocationRecordsViewModel : BaseViewModel
{
    //###################################################################################################
    //###################################################################################################
    private readonly IAuthenticatorManager                                             _authenticatorManager;
    private readonly IGeofencingManager                                                _geofencingManager;
    private readonly IRepository<GeofenceRecordEntity>                                 _geofenceRecordRepository;
    //###################################################################################################
    private GeofenceRegionEntity?              _location;
    /// <summary>
    /// Holds all of the user's entities as loaded, before the location filter; FilterEvents and
    /// both neighbour lookups read it, and it stays null until the first load finishes.
    /// </summary>
    private List<GeofenceRecordEntity>?        _allRecordEntities;
    private ObservableCollection<GeofenceRecord>? _records;
    private GeofenceRecord?                       _selectedRecord;
    /// <summary>
    /// Starts on the activities view; SelectActivitiesCommand sets it to true and SelectMapCommand
    /// sets it to false.
    /// </summary>
    private bool                                  _isActivitiesSelected = true;
    //###################################################################################################
    //###################################################################################################
    public GeofencingLocationRecordsViewModel(IAuthenticatorManager authenticatorManager,
        IGeofencingManager                                          geofencingManager,
        IRepository<GeofenceRecordEntity>                          geofenceRecordRepository)
    {
        _authenticatorManager  = authenticatorManager;
        _geofencingManager     = geofencingManager;
        _geofenceRecordRepository = geofenceRecordRepository;
    }

    //###################################################################################################
    /// <summary>Send the elements by Route</summary>
    public GeofenceRegionEntity? Location
    {
        get => _location;
        // Shell passes the query value here; SetLocation ignores null and the instance already
        // held, so assigning the current location again does not reload.
        set => SetLocation(value!);
    }
    //###################################################################################################
    public bool IsActivitiesSelected
    {
        get => _isActivitiesSelected;
        set => SetProperty(ref _isActivitiesSelected, value);
    }
    //###################################################################################################
    public GeofenceRecord? SelectedRecord
    {
        get => _selectedRecord;
        set => SetProperty(ref _selectedRecord, value);
    }
    //###################################################################################################
    public IAsyncRelayCommand<GeofenceRecord?> SelectRecordCommand => new AsyncRelayCommand<GeofenceRecord?>(SelectRecord);
    /// <summary>
    /// Like the other command properties, this builds a new command object on every get; ".."
    /// navigates back one level in the Shell stack.
    /// </summary>
    public IRelayCommand                       CloseCommand        => new RelayCommand(() => Shell.Current.GoToAsync(".."));
    public IRelayCommand                       SelectActivitiesCommand =>
        new RelayCommand(() => { IsActivitiesSelected = true; });
    public IRelayCommand SelectMapCommand => new RelayCommand(() => { IsActivitiesSelected = false; });

    //###################################################################################################
    //###################################################################################################
    public ObservableCollection<GeofenceRecord>? Records
    {
        get => _records;
        set => SetProperty(ref _records, value);
    }
    //###################################################################################################
    //###################################################################################################

    private async Task InitAsync()
    {
        // Fetches only entities whose Username matches the signed-in user; FilterEvents applies
        // the location filter in memory afterwards.
        _allRecordEntities = await _geofenceRecordRepository
            .GetAsync(@record => @record.Username == _authenticatorManager.Username);

        FilterEvents();
    }

    private async Task SelectRecord(GeofenceRecord? record)
    {
        if (record is null)
        {
            return;
        }

        // Clearing the selection before awaiting the editor leaves no item selected, so selecting
        // the same record later is again a change that SetProperty reports.
        SelectedRecord = null;
        await EditRecordAsync(record);
    }

    private void SetLocation(GeofenceRegionEntity location)
    {
        if (location is null || ReferenceEquals(location, _location))
        {
            return;
        }

        _location = location;
        OnPropertyChanged(nameof(Location));
        // InitAsync is not awaited, so the setter returns before loading ends and Records is
        // assigned from the thread-pool task once it completes.
        Task.Run(InitAsync);
    }

    private void FilterEvents()
    {
        // Returns early when called before the first load has filled the cache.
        if (_allRecordEntities is null)
        {
            return;
        }

        // The edit and delete methods are passed to the factory so that each produced item can
        // invoke them, and the one-element region list holds only the current location.
        IEnumerable<GeofenceRecord> records = GeofenceRecordsFactory.Produce(_allRecordEntities
                                                                                    .Where(@record => @record.LocationId ==
                                                                                        Location!.Id)
                                                                                    .ToList(),
            new List<GeofenceRegionEntity> { Location! }, EditRecordAsync, DeleteRecord);

        // Sorts by EnterTime descending, so entries at 09:00, 14:00 and 11:00 display as 14:00,
        // 11:00, 09:00.
        List<GeofenceRecord> filtered = records
            .OrderByDescending(item => item.EnterTime)
            .ToList();

        Records = new ObservableCollection<GeofenceRecord>(filtered);
    }

    private async Task<bool> EditRecordAsync(GeofenceRecord geofenceRecord)
    {
        // Neighbours come from _allRecordEntities in the order the repository returned them, which
        // can differ from the EnterTime order shown in the list.
        GeofenceRecordEntity? previous = FindPreviousRecord(geofenceRecord);
        GeofenceRecordEntity? next     = FindNextRecord(geofenceRecord);

        EditRecordNavigationArgs navigationArgs =
            new(geofenceRecord, previous!, next!, DeleteRecord);

        // A true result from the edit page rebuilds Records from the cached entities without
        // reloading them; this method returns true in every case.
        if (await NavigationService.NavigateToEditRecordPageWithResult(navigationArgs))
        {
            FilterEvents();
        }

        return true;
    }

    private void DeleteRecord(GeofenceRecord geofenceRecord)
    {
        // The index is taken before removal so the undo callback can put the record back where it
        // was, for example removing the item at 2 and reinserting it at 2.
        int index = Records!.IndexOf(geofenceRecord);
        Records.Remove(geofenceRecord);

        // The first callback restores only the in-memory list; the second deletes the entity
        // through the manager, reloads the user's records and then syncs events with false.
        UndoPopup.Show("Activity Deleted",
            () => Records.Insert(index, geofenceRecord),
            async () =>
            {
                await _geofencingManager.DeleteRecord(geofenceRecord.Entity);
                await InitAsync();
                await _geofencingManager.SyncGeofenceEventsAsync(false);
            }, 5000);
    }

    private GeofenceRecordEntity? FindPreviousRecord(GeofenceRecord geofenceRecord)
    {
        int index = _allRecordEntities!.IndexOf(geofenceRecord.Entity);

        // The first entity has no predecessor and yields null.
        if (index == 0)
        {
            return null;
        }

        return _allRecordEntities[index - 1];
    }

    private GeofenceRecordEntity? FindNextRecord(GeofenceRecord geofenceRecord)
    {
        int index = _allRecordEntities!.IndexOf(geofenceRecord.Entity);

        // With three entities, index 2 gives 3 >= 3 and yields null, while index 1 returns the
        // entity at 2.
        if (index + 1 >= _allRecordEntities.Count)
        {
            return null;
        }

        return _allRecordEntities[index + 1];
    }
}
