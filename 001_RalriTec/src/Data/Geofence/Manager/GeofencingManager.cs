/*
 * Keeps the signed-in user's geofence regions and visit records in local storage, turns platform
 * enter and exit events into timed records, and posts finished records to the server. Init is the
 * entry point: it fetches regions, replaces the stored copies, seeds records from the server if
 * none exist locally, checks location permission, starts monitoring and then prompts for activity
 * types. HandleEventsAsync opens a record on enter and closes it on exit, and
 * PromptActivityTypeSelectionAsync fills in missing activity types. SyncGeofenceEventsAsync then
 * sends closed, unsynced records. Three static semaphores serialize event handling, prompting and
 * permission checks across all instances.
 */
using System.Linq.Expressions;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Services;
using RalriTec.Common.Data.Api.Services;
using Refit;
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.Geofence.Mapper;
using RalriTec.Data.Geofence.PlatformService;
using RalriTec.Data.Login.Manager;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.SelectActivityType;
using ApplicationModel = Microsoft.Maui.ApplicationModel;
using Geolocation = Microsoft.Maui.Devices.Sensors.Geolocation;
using GeolocationError = Microsoft.Maui.Devices.Sensors.GeolocationError;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;
using Timer = System.Timers.Timer;

namespace RalriTec.Data.Geofence.Manager;

/// <summary>
/// Each repository query here is filtered by the signed-in username, so rows of different users
/// stored in the same tables stay apart.
/// </summary>
public class GeofencingManager : IGeofencingManager
{
	private const string Tag = nameof(GeofencingManager);

	/// <summary>
	/// Static with a count of one, so only one prompt pass runs at a time across all instances; a
	/// second caller waits for the first to finish rather than being skipped.
	/// </summary>
	private static readonly SemaphoreSlim PromptActivityTypeSemaphoreSlim = new SemaphoreSlim(1, 1);

	/// <summary>
	/// Queues concurrent permission checks so the enable-services dialog or the permissions page is
	/// driven by one caller at a time.
	/// </summary>
	private static readonly SemaphoreSlim LocationPermissionsSemaphoreSlim = new SemaphoreSlim(1, 1);

	/// <summary>
	/// Serializes HandleEventsAsync so the duplicate check in IsAlreadyRecorded and the open-record
	/// lookup in FindEnterRecordAsync see the writes of any batch handled before.
	/// </summary>
	private static readonly SemaphoreSlim HandleEventSemaphoreSlim = new SemaphoreSlim(1, 1);

	private readonly IRepository<GeofenceRegionEntity> _geofenceRegionsRepository;

	private readonly IRepository<GeofenceRecordEntity> _geofenceRecordsRepository;

	private readonly ILogService _logService;

	private readonly INavigationService _navigationService;

	private readonly ITordaVexApi _tordaVexApi;

	private readonly IGeofencingService _geofencingService;

	private readonly IAuthenticatorManager _authenticatorManager;

	private readonly ILocalNotificationsService _localNotificationsService;

	/// <summary>
	/// Read from the authenticator on each access, so it gives the user signed in at the moment of
	/// the query.
	/// </summary>
	private string CurrentUsername => _authenticatorManager.Username;

	public GeofencingManager(
		ILogService logService,
		INavigationService navigationService,
		ITordaVexApi tordaVexApi,
		IGeofencingService geofencingService,
		IAuthenticatorManager authenticatorManager,
		ILocalNotificationsService localNotificationsService,
		IRepository<GeofenceRegionEntity> geofenceRegionsRepository,
		IRepository<GeofenceRecordEntity> geofenceRecordsRepository)
	{
		_logService = logService;
		_navigationService = navigationService;
		_tordaVexApi = tordaVexApi;
		_geofencingService = geofencingService;
		_authenticatorManager = authenticatorManager;
		_localNotificationsService = localNotificationsService;
		_geofenceRegionsRepository = geofenceRegionsRepository;
		_geofenceRecordsRepository = geofenceRecordsRepository;
	}

	public async Task Init()
	{
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(Init)}");
		// Without a user there is nothing to scope regions or records to, so nothing is fetched or
		// monitored.
		if (_authenticatorManager.Username.IsNullOrEmpty())
		{
			_logService.LogInfo($"{nameof(GeofencingManager)} Username is NullOrEmpty");
			return;
		}

		GeofenceRegionEntity[]? geofenceRegions = await GetGeofencingRegionsAsync();
		// Null means the request or the mapping failed; the stored regions are then kept as they
		// are and monitoring is not started.
		if (geofenceRegions == null)
		{
			_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} null");
			return;
		}

		if (geofenceRegions.IsEmpty())
		{
			_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} empty");
			// An empty list clears the stored regions, so GetRegionByIdAsync finds nothing and
			// later events for old regions are skipped.
			await DeleteUserGeofenceRegionsAsync(_authenticatorManager.Username);
			_navigationService.ShowError(nameof(AppConstants.MyQuickPass), "No Locations to monitor");
			return;
		}

		LogRegions(geofenceRegions);
		await UpdateGeofenceRegionsAsync(geofenceRegions);

		// Must be taken before FetchRecordsFromServer: once server records are copied in, the
		// table is no longer empty and this would answer false, so the synthetic enter event is
		// raised only when the device had no local records at all.
		var shouldCheckIfAlreadyInGeofence = await ShouldCheckIfAlreadyInGeofence();

		//Fetch records from server if local records table is empty
		await FetchRecordsFromServer();

		bool hasLocationPermission = await HasLocationPermissionAsync();
		// Without permission, regions and records stay stored but monitoring and the prompt are
		// skipped.
		if (!hasLocationPermission)
			return;

		_geofencingService.StartMonitoring(geofenceRegions);
		if (shouldCheckIfAlreadyInGeofence)
			await CheckIfAlreadyInGeofence(geofenceRegions);

		// Runs last so the monitoring state and any synthetic enter record already exist when open
		// records are checked.
		await PromptActivityTypeSelectionAsync();
	}

	/// <summary>
	/// Seeds the local table only when the current user has no local records, copying server events
	/// into it; failures are logged and swallowed so Init carries on.
	/// </summary>
	private async Task FetchRecordsFromServer()
	{
		try
		{
			var localRecords = await _geofenceRecordsRepository.GetAsync(r => r.Username == CurrentUsername);
			if (!localRecords.IsEmpty())
			{
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(FetchRecordsFromServer)} {nameof(localRecords)} is not empty");
				return;
			}

			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(FetchRecordsFromServer)} {nameof(localRecords)} is empty");
			// DateTime.Today is local midnight, so the window starts at midnight seven days back
			// and covers those seven full days plus today so far.
			DateTime fromDate = DateTime.Today - TimeSpan.FromDays(7);
			ApiResponse<GeofenceEventDto[]?> remoteRecordsResponse = await _tordaVexApi.GetGeofencingEventsAsync(CurrentUsername, fromDate);
			// A null or empty content array inserts nothing.
			if (remoteRecordsResponse.Content is { Length: > 0 })
			{
				GeofenceRecordEntity[] records = GeofenceRecordMapper.Map(remoteRecordsResponse.Content, CurrentUsername);
				foreach (GeofenceRecordEntity record in records)
				{
					// Inserted one at a time; an exception partway keeps the rows already inserted
					// and jumps to the catch.
					await _geofenceRecordsRepository.CreateAsync(record);
				}

				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(FetchRecordsFromServer)} success {records.Length} records");
			}

			_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(FetchRecordsFromServer)} server {remoteRecordsResponse.StatusCode} status code");
		}
		catch (Exception e)
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(FetchRecordsFromServer)}");
			e.Log();
		}
	}

	/// <summary>
	/// Returns null on a non-success status, missing Locations, or a mapper exception; an empty
	/// array is a distinct result that Init treats as "no regions".
	/// </summary>
	private async Task<GeofenceRegionEntity[]?> GetGeofencingRegionsAsync()
	{
		ApiResponse<GeofencingRegionsResponse?> response = await _tordaVexApi.GetGeofencingRegionsAsync(_authenticatorManager.Username);
		if (!response.IsSuccessStatusCode || response.Content?.Locations == null)
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} {nameof(response.StatusCode)} {response.StatusCode}");
			// Error is only cast to ApiException for its content; any other error type logs an
			// empty value here.
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} {nameof(response.Error)} {(response.Error as ApiException)?.Content}");
			return null;
		}

		try
		{
			return GeofenceRegionMapper.Map(
				response.Content.Locations,
				_authenticatorManager.Username);
		}
		catch (Exception e)
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} mapping failed");
			e.Log();
			return null;
		}
	}

	private void LogRegions(GeofenceRegionEntity[] geofenceRegions)
	{
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} {geofenceRegions.Length} regions");
		foreach (var geofenceRegion in geofenceRegions)
		{
			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(GetGeofencingRegionsAsync)} {geofenceRegion}");
		}
	}

	/// <summary>
	/// True only when the query returns an empty list; a null result or an exception gives false,
	/// so a failing query never raises the synthetic enter event.
	/// </summary>
	private async Task<bool> ShouldCheckIfAlreadyInGeofence()
	{
		try
		{
			var localRecords = await _geofenceRecordsRepository.GetAsync(record => record.Username == CurrentUsername);
			return localRecords?.Count == 0;
		}
		catch(Exception e)
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(ShouldCheckIfAlreadyInGeofence)}");
			e.Log();
			return false;
		}
	}

	/// <summary>
	/// Builds a synthetic enter event when the device is already inside a region at startup, since
	/// the platform reports transitions rather than the current state.
	/// </summary>
	private async Task CheckIfAlreadyInGeofence(GeofenceRegionEntity[] geofenceRegions)
	{
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(CheckIfAlreadyInGeofence)}");
		var loc = await Geolocation.GetLocationAsync();

		if (loc == null)
		{
			_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(CheckIfAlreadyInGeofence)} {nameof(Geolocation)}.{nameof(Geolocation.GetLocationAsync)} return null");
			return;
		}

		// LocationPoint takes longitude first, then latitude.
		var currentLocationPoint = new LocationPoint(loc.Longitude, loc.Latitude);
		// Matches a region when the distance to its polygon center is within the radius plus 15 in
		// the same units; with radius 100, a distance of 110 matches and 120 does not. With
		// overlapping regions, the first in array order wins.
		GeofenceRegionEntity? matchGeofence = geofenceRegions.FirstOrDefault(region=>region.PolygonCenter.GetDistanceTo(currentLocationPoint) <= region.Radius + 15);

		if (matchGeofence == null)
		{
			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(CheckIfAlreadyInGeofence)} {nameof(matchGeofence)} is null");
			return;
		}

		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(CheckIfAlreadyInGeofence)} {nameof(matchGeofence)} is {matchGeofence.Id}");
		GeofenceEventEntity eventEntity = new GeofenceEventEntity(
			_authenticatorManager.Username,
			matchGeofence.Id,
			currentLocationPoint.Longitude,
			currentLocationPoint.Latitude,
			GeofenceTransition.Enter,
			DateTime.Now);

		// Notifications are suppressed, but the enter record is still created.
		await HandleEventsAsync(suppressNotifications: true, eventEntity);
	}

	/// <summary>
	/// For each event it looks up the region, skipping unknown ones, then opens a record on enter
	/// or closes the open one on exit, and notifies unless suppressed. An exception stops the rest
	/// of the batch, and the finally block always releases the semaphore.
	/// </summary>
	public async Task HandleEventsAsync(bool suppressNotifications, params GeofenceEventEntity[] geofenceEvents)
	{
		await HandleEventSemaphoreSlim.WaitAsync();

		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(geofenceEvents)} is {geofenceEvents.Length}");
		bool hasExitEvent = false;
		try
		{
			foreach (GeofenceEventEntity geofenceEvent in geofenceEvents)
			{
				var region = await GetRegionByIdAsync(geofenceEvent.LocationId);
				if (region == null)
				{
					_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(region)} is {region}");
					continue;
				}

				// With zero or one activity there is no choice to make, so the default is set up
				// front; with several, the event keeps its own id, and 0 is used elsewhere here as
				// "not yet chosen".
				if (region.Activities.Length <= 1)
				{
					geofenceEvent.ActivityTypeId = region.DefaultActivityId;
					_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} set {geofenceEvent.ActivityTypeId} to {nameof(region.DefaultActivityId)}");
				}

				var skipAskForActivityType = false;
				// Per-event copy, so forcing suppression for one exit without an enter record does
				// not silence the rest of the batch.
				var suppressNotification = suppressNotifications;

				GeofenceRecordEntity? recordEntity = null;
				if (geofenceEvent.Transition == GeofenceTransition.Enter)
				{
					// Skips an enter whose region's last record is still open and was entered less
					// than 15 seconds ago.
					if (await IsAlreadyRecorded(geofenceEvent))
					{
						_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(IsAlreadyRecorded)}");
						continue;
					}
					var enterRecord = new GeofenceRecordEntity(_authenticatorManager.Username, region.Id, geofenceEvent.ActivityTypeId, geofenceEvent.Time);
					await _geofenceRecordsRepository.CreateAsync(enterRecord);
					recordEntity = enterRecord;
					_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(_geofenceRecordsRepository.CreateAsync)} done");
				}
				else
				{
					hasExitEvent = true;
					var enterRecord = await FindEnterRecordAsync(region.Id);
					if (enterRecord != null)
					{
						// Both exit fields start equal; the adjusted pair is what
						// UpdateRecordAsync sends to the server and what the overlap check
						// compares.
						enterRecord.OriginExitTime = await GetCorrelatedExitTime(enterRecord, geofenceEvent.Time);
						enterRecord.AdjustedExitTime = enterRecord.OriginExitTime;
						if (enterRecord.ActivityTypeId == 0)
						{
							enterRecord.ActivityTypeId = region.DefaultActivityId;
						}
						await _geofenceRecordsRepository.UpdateAsync(enterRecord);
						geofenceEvent.ActivityTypeId = enterRecord.ActivityTypeId;
						// Used below only when the activity name is null, to turn the notification
						// into the ignore text instead of a prompt.
						skipAskForActivityType = enterRecord.LessThanFiveMinutes();
						recordEntity = enterRecord;
						_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(_geofenceRecordsRepository.UpdateAsync)} done");

					}
					else
					{
						//No enter record, user opened app for first time inside geofencing location and received exit event
						suppressNotification = true;
						_logService.LogError($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(FindEnterRecordAsync)} return null");
					}
				}

				// Reached with recordEntity set on every path, because an exit without an enter
				// record forces suppression and continues here.
				if (suppressNotification)
				{
					_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(suppressNotifications)} true");
					continue;
				}

				// Null when the id is 0 or is not in the region's activity list.
				var activityTypeName = region.Activities.FirstOrDefault(activity => activity.Id == geofenceEvent.ActivityTypeId)?.Name;
				bool ignoreRecord = activityTypeName == null && skipAskForActivityType;
				if (ignoreRecord)
				{
					activityTypeName = "Ignoring record, less than 5 minutes";
				}
				// The record's DatabaseId doubles as the notification id, the same key
				// SetActivityTypeIdAsync uses to find records.
				string id = recordEntity.DatabaseId;
				// Concatenates the enum name and region name, for example "Enter Office" for an
				// enter into a region named Office.
				string title = (geofenceEvent.Transition) + " " + region.Name;
				string content = activityTypeName ?? "Tap to select Activity Type";
				// The region, and with it its activity list, is attached only when no activity is
				// set and the record is not being ignored.
				if (ignoreRecord || recordEntity.ActivityTypeId != 0)
				{
					await NotifyGeofenceEventAsync(id, title, content);
				}
				else
				{
					await NotifyGeofenceEventAsync(id, title, content, region);
				}
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HandleEventsAsync)} {nameof(NotifyGeofenceEventAsync)} done");
				recordEntity = null;
			}

			// Only closed records qualify for sync, so syncing is triggered only by a batch that
			// had an exit.
			if (hasExitEvent)
			{
				await SyncGeofenceEventsAsync();
			}
		}
		catch (Exception e)
		{
			_logService.Log(e);
		}
		finally
		{
			HandleEventSemaphoreSlim.Release();
		}
	}

	/// <summary>
	/// If another of the user's records entered within the minute before this exit, the exit is
	/// moved back one minute so the visits don't overlap, but never to or before this record's
	/// enter. Example: exit 10:00:00 with another enter at 09:59:30 gives 09:59:00; if this record
	/// entered at 09:59:20, the result is 09:59:20.5. Any exception returns the raw exit time.
	/// </summary>
	private async Task<DateTime> GetCorrelatedExitTime(GeofenceRecordEntity currentRecord, DateTime exitTime)
	{
		DateTime minuteBeforeExitTime;
		try
		{
			minuteBeforeExitTime = exitTime - TimeSpan.FromMinutes(1);
			// Both bounds are strict, so an enter exactly one minute before, or exactly at, the
			// exit does not count.
			if ((await _geofenceRecordsRepository
				    .GetAsync(record =>
					    record.Username == _authenticatorManager.Username
					    && record.DatabaseId != currentRecord.DatabaseId
					    && record.OriginEnterTime < exitTime
					    && record.OriginEnterTime > minuteBeforeExitTime)).IsEmpty())
			{
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(GetCorrelatedExitTime)} return origin exit time {exitTime}");
				return exitTime;
			}

			DateTime correlatedExitTime = exitTime - TimeSpan.FromMinutes(1);

			if (correlatedExitTime < currentRecord.OriginEnterTime)
			{
				_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(GetCorrelatedExitTime)} correlated exit time = currentRecord.OriginEnterTime + 0.5 sec");
				correlatedExitTime = currentRecord.OriginEnterTime + TimeSpan.FromMilliseconds(500);
			}

			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(GetCorrelatedExitTime)} return correlated exit time {correlatedExitTime}");
			return correlatedExitTime;
		}
		catch (Exception e)
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(GetCorrelatedExitTime)} Exception {e}");
			e.Log();
			return exitTime;
		}
	}

	/// <summary>
	/// Saves locally first, then pushes the adjusted times and activity only for records already on
	/// the server. Unsynced records go out later through SyncGeofenceEventsAsync, whose query
	/// requires RemoteId to be null. A non-success status throws after the local save, so the local
	/// change stays.
	/// </summary>
	public async Task UpdateRecordAsync(GeofenceRecordEntity recordEntity)
	{
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(UpdateRecordAsync)} {nameof(recordEntity.DatabaseId)} to {recordEntity.DatabaseId}");
		await _geofenceRecordsRepository.UpdateAsync(recordEntity);

		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(UpdateRecordAsync)} {nameof(recordEntity.RemoteId)} {recordEntity.RemoteId}");
		if (recordEntity.RemoteId.IsNullOrEmpty())
			return;

		GeofenceUpdateEventRequest request = new GeofenceUpdateEventRequest
		{
			AdjustedEnterTime = recordEntity.AdjustedEnterTime,
			AdjustedExitTime = recordEntity.AdjustedExitTime,
			AdjustedActivityTypeId = recordEntity.ActivityTypeId
		};

		ApiResponse<string?> response = await _tordaVexApi.UpdateGeofencingEventAsync(_authenticatorManager.Username, recordEntity.RemoteId, request);
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(UpdateRecordAsync)} {nameof(_tordaVexApi.UpdateGeofencingEventAsync)} {nameof(response.StatusCode)} {response.StatusCode}");
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(UpdateRecordAsync)} {nameof(_tordaVexApi.UpdateGeofencingEventAsync)} {nameof(response.Content)} {response.Content}");
		await response.EnsureSuccessStatusCodeAsync();
	}

	/// <summary>
	/// Accepts only an activity id listed for the record's region; an unknown record, region or
	/// activity is logged and nothing changes. The update is local only, and the record is sent on
	/// a later sync.
	/// </summary>
	public async Task SetActivityTypeIdAsync(string recordId, int activityTypeId)
	{
		_logService.LogInfo($"Set activityTypeID {activityTypeId} for recordId {recordId}");

		try
		{
			var record = await _geofenceRecordsRepository.FindAsync(r => r.Username == CurrentUsername && r.DatabaseId == recordId);
			if (record == null)
			{
				{
					_logService.LogError($"{nameof(GeofencingManager)} {nameof(SetActivityTypeIdAsync)} {nameof(record)} is {record}");
					return;
				}
			}

			var region = await GetRegionByIdAsync(record.LocationId);
			if (region == null)
			{
				_logService.LogError($"{nameof(GeofencingManager)} {nameof(SetActivityTypeIdAsync)} {nameof(region)} is {region}");
				return;
			}

			var activityType = region.Activities.FirstOrDefault(a => a.Id == activityTypeId);
			if (activityType == null)
			{
				_logService.LogError($"{nameof(GeofencingManager)} {nameof(SetActivityTypeIdAsync)} {nameof(activityType)} is {activityType}");
				return;
			}

			record.ActivityTypeId = activityType.Id;

			await _geofenceRecordsRepository.UpdateAsync(record);
		}
		catch (Exception e)
		{
			e.Log();
		}
	}

	/// <summary>
	/// Closes long-open records, then asks the user about each record without an activity type, one
	/// page at a time. It saves each choice, removes records whose region is gone or that the user
	/// deletes, then syncs and shows the geofencing page.
	/// </summary>
	public async Task PromptActivityTypeSelectionAsync(bool isUserInitiated = false)
	{
		await PromptActivityTypeSemaphoreSlim.WaitAsync();
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} {nameof(isUserInitiated)} is {isUserInitiated}");
		try
		{
			// If the record does not have an exit time and has an entry time for more than 28 hours,
			// it automatically exited the geofencing record at 28 hours after the entry time
			await Apply28HoursRule();

			var notFilledRecords = await _geofenceRecordsRepository.GetAsync(record => record.Username == _authenticatorManager.Username && record.ActivityTypeId == 0);
			// Records for which LessThanFiveMinutes holds are neither prompted here nor synced
			// later.
			notFilledRecords = notFilledRecords.Where(record => !record.LessThanFiveMinutes()).ToList();
			if (notFilledRecords.Count == 0)
			{
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} {nameof(notFilledRecords)} 0, {nameof(isUserInitiated)} = {isUserInitiated}");
				if (isUserInitiated)
				{
					_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} {nameof(NavigateToGeofencingPage)}");
					// With nothing to fill in, the page is opened only on a user request; a
					// background call just syncs.
					NavigateToGeofencingPage();
				}

				await SyncGeofenceEventsAsync(isUserInitiated);
				return;
			}

			foreach (GeofenceRecordEntity currentRecord in notFilledRecords)
			{
				if (currentRecord.ActivityTypeId == 0)
				{
					var locationRegion = await GetRegionByIdAsync(currentRecord.LocationId);
					if (locationRegion == null)
					{
						_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} remove record for null {nameof(locationRegion)}");
						await _geofenceRecordsRepository.RemoveAsync(currentRecord);
						continue;
					}
					// Awaited, so the pages appear one after another in query order.
					int activityTypeId = await _navigationService.NavigateToSelectActivityTypePageAsync(currentRecord, locationRegion);
					currentRecord.ActivityTypeId = activityTypeId;

					// A result of 0 is not saved, so the record stays unfilled and is offered
					// again on the next pass.
					if (currentRecord.ActivityTypeId == 0)
					{
						_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} {nameof(_navigationService.NavigateToSelectActivityTypePageAsync)} fail");
						continue;
					}

					// The delete sentinel from the selection page removes the record locally only;
					// any server copy is left as it is.
					if (currentRecord.ActivityTypeId == SelectActivityTypePageViewModel.DeleteAction)
					{
						_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} {nameof(_navigationService.NavigateToSelectActivityTypePageAsync)} DeleteAction");
						await _geofenceRecordsRepository.RemoveAsync(currentRecord);
						continue;
					}

					await _geofenceRecordsRepository.UpdateAsync(currentRecord);
					_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(PromptActivityTypeSelectionAsync)} {nameof(_geofenceRecordsRepository.UpdateAsync)} {nameof(currentRecord.DatabaseId)} {currentRecord.DatabaseId}");
				}
			}

			await SyncGeofenceEventsAsync(isUserInitiated);
			NavigateToGeofencingPage();
		}
		catch (Exception e)
		{
			e.Log();
		}
		finally
		{
			PromptActivityTypeSemaphoreSlim.Release();
		}
	}

	/// <summary>
	/// Closes records still open after more than 28 hours at enter plus 28 hours. Example: entered
	/// 08:00 and checked 29 hours later, the exit becomes 12:00 the next day. Records whose region
	/// no longer exists stay open.
	/// </summary>
	private async Task Apply28HoursRule()
	{
		var notExitedRecords = await _geofenceRecordsRepository.GetAsync(record => record.Username == _authenticatorManager.Username && record.OriginExitTime == null);
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(Apply28HoursRule)} notExited count {notExitedRecords?.Count ?? 0}");
		if (notExitedRecords == null || notExitedRecords.Count == 0)
		{
			return;
		}

		// Compared against local DateTime.Now, the same clock used elsewhere here for event times.
		List<GeofenceRecordEntity> notExitedInLast28Hours = notExitedRecords.Where(record => DateTime.Now - record.OriginEnterTime > TimeSpan.FromHours(28)).ToList();
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(Apply28HoursRule)} notExitedIn28Hours count {notExitedInLast28Hours.Count}");
		if (notExitedInLast28Hours.Count == 0)
		{
			return;
		}

		foreach (GeofenceRecordEntity record in notExitedInLast28Hours)
		{
			var region = await GetRegionByIdAsync(record.LocationId);
			if (region == null)
			{
				_logService.LogError($"{nameof(GeofencingManager)} {nameof(Apply28HoursRule)} region not found for LocationId {record.LocationId}");
				continue;
			}

			record.OriginExitTime = record.OriginEnterTime + TimeSpan.FromHours(28);
			record.AdjustedExitTime = record.OriginExitTime;

			if (record.ActivityTypeId == 0)
			{
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(Apply28HoursRule)} set DefaultActivityId");
				record.ActivityTypeId = region.DefaultActivityId;
			}

			await _geofenceRecordsRepository.UpdateAsync(record);

			var activityTypeName = region.Activities.FirstOrDefault(activity => activity.Id == record.ActivityTypeId)?.Name;
			var content = "Automatically Exit " + region.Name + " because 28 hour exceeded";
			// The auto-exit text is passed as the title and the activity name as the body, which
			// is null when no listed activity matches.
			await NotifyGeofenceEventAsync(record.DatabaseId, content, activityTypeName);
		}

		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(Apply28HoursRule)} finish method");
	}

	/// <summary>
	/// Posts closed records that have an activity and no RemoteId, one request per record, skipping
	/// those that overlap another record. A failed post leaves RemoteId null, so the record is
	/// retried on the next sync.
	/// </summary>
	public async Task SyncGeofenceEventsAsync(bool isUserInitiated = false)
	{
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)}");
		if (_authenticatorManager.Username.IsNullOrEmpty())
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)} {nameof(_authenticatorManager.Username)} {nameof(String.IsNullOrEmpty)}");
			return;
		}
		var localRecords = await _geofenceRecordsRepository.GetAsync(record => record.Username == _authenticatorManager.Username && record.RemoteId == null && record.ActivityTypeId != 0 && record.OriginExitTime != null);
		localRecords = localRecords.Where(record => !record.LessThanFiveMinutes()).ToList();
		if (localRecords.Count == 0)
		{
			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)} {nameof(localRecords)} count 0");
			return;
		}

		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)} {nameof(localRecords)} count {localRecords.Count}");

		//Don't show notifications about few overlapping records
		bool notifiedOverlappingRecords = isUserInitiated;
		foreach (GeofenceRecordEntity localRecord in localRecords)
		{
			if (await HasOverlappingRecordsAsync(localRecord))
			{
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HasOverlappingRecordsAsync)} {localRecord.LocationId} true");
				if (!notifiedOverlappingRecords)
				{
					await _localNotificationsService.ShowNotification(
						AppConstants.Geofencing.Overlapping,
						"Some records not sent to the server",
						"Please adjust time for overlapping records",
						AppConstants.Geofencing.Overlapping);
					notifiedOverlappingRecords = true;
				}
				continue;
			}

			// A single-item request per record, so the first id in the response belongs to that
			// record.
			var postEventRequest = new GeofencePostEventRequest(new[] { GeofenceRecordMapper.Map(localRecord) });
			var response = await _tordaVexApi.PostGeofencingEventsAsync(_authenticatorManager.Username, postEventRequest);
			if (!response.IsSuccessStatusCode)
			{
				_logService.LogError($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)} {nameof(_tordaVexApi.PostGeofencingEventsAsync)} fail {nameof(response.StatusCode)} {response.StatusCode}, {nameof(response.Error)} {response.Error}");
				continue;
			}

			var remoteId = response.Content?.FirstOrDefault()?.Id;
			if (remoteId.IsNullOrEmpty())
			{
				_logService.LogError($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)} {nameof(_tordaVexApi.PostGeofencingEventsAsync)} response id null");
				continue;
			}

			// Setting RemoteId excludes the record from future syncs and makes UpdateRecordAsync
			// push later edits.
			localRecord.RemoteId = response.Content?.FirstOrDefault()?.Id;
			await _geofenceRecordsRepository.UpdateAsync(localRecord);
			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(SyncGeofenceEventsAsync)} {nameof(_geofenceRecordsRepository.UpdateAsync)} {nameof(localRecord.RemoteId)} {localRecord.RemoteId}");
		}
	}

    /// <summary>
    /// Deletes the server copy first when the record was synced, then removes the local row.
    /// </summary>
    public async Task DeleteRecord(GeofenceRecordEntity recordEntity)
    {
   	     if (recordEntity.RemoteId.NotNullNorEmpty())
        {
       		 await _tordaVexApi.DeleteEvent(recordEntity.RemoteId);
        }

   		 await _geofenceRecordsRepository.RemoveAsync(recordEntity);
    }

    /// <summary>
    /// Counts all of the user's records with no activity, including those the prompt filters out
    /// with LessThanFiveMinutes; any error gives 0.
    /// </summary>
    public async Task<int> GetMenuCountAsync()
	{
		try
		{
			var localRecords = await _geofenceRecordsRepository.GetAsync(record => record.Username == CurrentUsername && record.ActivityTypeId == 0);
			return localRecords?.Count ?? 0;
		}
		catch (Exception e)
		{
			_logService.LogError($"{nameof(GeofencingManager)} {nameof(GetMenuCountAsync)}");
			e.Log();
			return 0;
		}
	}

	/// <summary>
	/// Checks four cases: the record lies strictly inside the other record, contains it
	/// (inclusive), starts inside it, or ends inside it. Shared endpoints don't count: 9:00–10:00
	/// against 10:00–11:00 is no overlap, while 9:00–10:00 against 9:30–11:00 is.
	/// </summary>
	private async Task<bool> HasOverlappingRecordsAsync(GeofenceRecordEntity record)
	{
		if (record.LessThanFiveMinutes())
			return false;

		var localRecords = await _geofenceRecordsRepository.GetAsync(otherRecord => record.DatabaseId != otherRecord.DatabaseId
			&& otherRecord.Username == CurrentUsername
			&& (record.AdjustedEnterTime > otherRecord.AdjustedEnterTime && record.AdjustedExitTime < otherRecord.AdjustedExitTime
			|| record.AdjustedEnterTime <= otherRecord.AdjustedEnterTime && record.AdjustedExitTime >= otherRecord.AdjustedExitTime
			|| record.AdjustedEnterTime > otherRecord.AdjustedEnterTime && record.AdjustedEnterTime < otherRecord.AdjustedExitTime
			|| record.AdjustedExitTime > otherRecord.AdjustedEnterTime && record.AdjustedExitTime < otherRecord.AdjustedExitTime));

		// Other records for which LessThanFiveMinutes holds never block a sync.
		var overlappingRecords = localRecords.Where(overlappingRecord => !overlappingRecord.LessThanFiveMinutes()).ToList();

		return overlappingRecords.Count > 0;
	}

	private async Task<bool> IsAlreadyRecorded(GeofenceEventEntity eventEntity)
	{
		GeofenceRecordEntity? record = (await _geofenceRecordsRepository.GetAsync(e => e.Username == _authenticatorManager.Username && e.LocationId == eventEntity.LocationId)).LastOrDefault();
		// Takes the last match in repository order; a duplicate means that record is still open
		// and its enter is under 15 seconds old.
		return record is { OriginExitTime: null } && DateTime.Now - record.OriginEnterTime < TimeSpan.FromSeconds(15);
	}

	private Task<GeofenceRegionEntity?> GetRegionByIdAsync(int locationId)
	{
		// Region ids are resolved only among the current user's stored regions.
		return _geofenceRegionsRepository.FindAsync(region => region.Username == CurrentUsername && region.Id == locationId);
	}

	private void NavigateToGeofencingPage()
	{
		// If a modal navigation stack already shows the tabs page, it is refreshed in place
		// instead of pushing another copy.
		var modalPage = Application.Current?.MainPage?.Navigation.ModalStack.FirstOrDefault(page => page is NavigationPage && ((NavigationPage)page).CurrentPage is GeofencingTabsPage);

		if (modalPage is NavigationPage navigationPage && navigationPage.CurrentPage is GeofencingTabsPage geofencingTabsPage)
		{
			geofencingTabsPage.ViewModel.RefreshEventsCommand.ExecuteAsync(null);
			return;
		}
		_navigationService.NavigateToGeofencingTabsPageWithResultAsync();
	}

    private async Task<GeofenceRecordEntity?> FindEnterRecordAsync(int locationId)
    {
        // Open means no AdjustedExitTime; FindAsync gives a single match for the region.
        var enterRecord = await _geofenceRecordsRepository.FindAsync(record => record.Username == _authenticatorManager.Username
            && record.LocationId == locationId
			&& record.AdjustedExitTime == null);
	    _logService.LogInfo($"{nameof(GeofencingManager)} {nameof(FindEnterRecordAsync)} {enterRecord?.DatabaseId}");
	    return enterRecord;
    }

	private async Task NotifyGeofenceEventAsync(string id, string title, string body, GeofenceRegionEntity? region = null)
	{
		_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(NotifyGeofenceEventAsync)}" +
			$" {nameof(id)} {id}," +
			$" {nameof(title)} {title}," +
			$" {nameof(body)} {body}," +
			$" {nameof(region)} {region?.UniqueId ?? "null"}");

		// UniqueId and activities are passed only when a region is given, which attaches the
		// activity choices to the notification.
		await _localNotificationsService.ShowNotification(
			id,
			title,
			body,
			AppConstants.Geofencing.Identifier,
			region?.UniqueId,
			region?.Activities);
	}

	/// <summary>
	/// Replaces the user's stored regions with the fetched set by deleting them all and inserting
	/// each one; an exception is logged and Init goes on with the fetched array.
	/// </summary>
	private async Task UpdateGeofenceRegionsAsync(GeofenceRegionEntity[] geofenceRegions)
	{
		try
		{
			await DeleteUserGeofenceRegionsAsync(_authenticatorManager.Username);

			foreach (GeofenceRegionEntity geofenceRegion in geofenceRegions)
			{
				await _geofenceRegionsRepository.CreateAsync(geofenceRegion);
			}
		}
		catch (Exception e)
		{
			_logService.Log(e);
		}
	}

	private async Task DeleteUserGeofenceRegionsAsync(string username)
	{
		var userRegions = await _geofenceRegionsRepository.GetAsync(region => region.Username == username);
		foreach (GeofenceRegionEntity region in userRegions)
		{
			await _geofenceRegionsRepository.RemoveAsync(region);
		}
	}

	/// <summary>
	/// With location services off, it asks the user to enable them, reports the device state and
	/// returns false. A granted LocationAlways status returns true, and any other status is decided
	/// by the permissions page.
	/// </summary>
	private async Task<bool> HasLocationPermissionAsync()
	{
		await LocationPermissionsSemaphoreSlim.WaitAsync();
		try
		{
			if (!_geofencingService.LocationServicesEnabled)
			{
				_logService.LogWarn($"{nameof(GeofencingManager)} {nameof(HasLocationPermissionAsync)} LocationServices are not Enabled");
				await AskUserToEnableLocationServices();
				PostDeviceInfoLocationServicesDisabled();
				return false;
			}

			var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

			if (status == PermissionStatus.Granted)
			{
				_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HasLocationPermissionAsync)} {nameof(PermissionStatus.Granted)}");
				return true;
			}

			var hasPermission = await _navigationService.NavigateToLocationPermissionsPageAsync(status);
			_logService.LogInfo($"{nameof(GeofencingManager)} {nameof(HasLocationPermissionAsync)} {hasPermission}");
			return hasPermission;
		}
		finally
		{
			LocationPermissionsSemaphoreSlim.Release();
		}
	}

	private async Task PostDeviceInfoLocationServicesDisabled()
	{
		try
		{
			await _authenticatorManager.UpdateDeviceInfo("LocationServicesDisabled");
		}
		catch (Exception e)
		{
			e.Log();
		}
	}

	private async Task AskUserToEnableLocationServices()
	{
		// On iOS the settings screen is opened directly; other platforms ask for confirmation
		// first.
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			OpenLocationSettings();
			return;
		}

		var openSettings = await UserDialogs.Instance.ConfirmAsync("To access MyQuickPass feature, open Settings and enable Location Services.", "Enable Location Services", "Open Settings", "Cancel");
		if (openSettings)
		{
			OpenLocationSettings();
		}
	}

	private void OpenLocationSettings()
	{
		// The cache flag is set before handing off to the platform settings screen, whether or not
		// the user changes anything there.
		App.AppCache.ShouldReinitGeofencing = true;
		_geofencingService.OpenLocationSettings();
	}
}
