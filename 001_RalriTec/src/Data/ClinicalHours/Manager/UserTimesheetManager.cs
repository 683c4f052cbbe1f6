/*
 * Loads, updates and deletes a user's timesheets through a remote service while keeping a local
 * cache in step. Reads go through the base-class request pipeline, which combines a validated
 * cache lookup, the service call, a fallback to unvalidated cache entries, and a save of fresh
 * DTOs into the cache. The resulting entities are then linked to activity, rotation and location
 * objects fetched from the other managers. Updates cache the record the service returns, and
 * deletes remove cache entries only after the service reports success.
 */
using RalriTec.Common.Data.Cache;
using RalriTec.Common.Data.Manager;
using RalriTec.Data.ClinicalHours.Api;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Cache;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Data.ClinicalHours.Mapper;
using Microsoft.Maui.Networking;
using RalriTec.Common.Data.Extensions;

namespace RalriTec.Data.ClinicalHours.Manager;

public class UserTimesheetManager : BaseManager<UserTimesheet>, IUserTimesheetManager
{
    private readonly IUserTimesheetService _userTimesheetService;
    private readonly IActivityManager _activityManager;
    private readonly ILocationManager _locationManager;
    private readonly IRotationManager _rotationManager;

    public UserTimesheetManager(ICacheService<UserTimesheet> cacheService,
        IConnectivity connectivityService,
        IUserTimesheetService userTimesheetService,
        IActivityManager activityManager,
        ILocationManager locationManager,
        IRotationManager rotationManager) : base(cacheService, connectivityService)
    {
        _userTimesheetService = userTimesheetService;
        _activityManager = activityManager;
        _locationManager = locationManager;
        _rotationManager = rotationManager;
    }

    /// <summary>
    /// Cache lifetime passed to the base class; the base class defines its unit.
    /// </summary>
    protected override int CacheDuration => 1;

    public async Task<IList<UserTimesheetEntity>> GetUserTimesheetsAsync(string username, DateTime fromDate, DateTime toDate)
    {
        // The base class sets the order of these steps. Here the cache reader validates entry age,
        // the fallback ignores it, and OnCompleted stores the DTO list from the service.
        var userTimesheets = await CreateRequest<IList<UserTimesheet>, IList<UserTimesheetDto>, IList<UserTimesheetEntity>>()
            .WithCacheRequest(() => GetCachedUserTimesheetsAsync(false, fromDate, toDate),
                UserTimesheetMapper.ToEntities)
            .WithFallback(async () =>
            {
                // Passing true skips the age check, so stale cached rows can still be returned. A
                // null lookup stays null here instead of becoming an empty list.
                var cachedResult = await GetCachedUserTimesheetsAsync(true, fromDate, toDate);
                return cachedResult == null ? null : UserTimesheetMapper.ToEntities(cachedResult);
            })
            .OnCompleted(SaveUserTimesheetsAsync)
            .ExecuteAsync(async () => { return await GetUserTimesheetsDtos(username, fromDate, toDate); },
                UserTimesheetMapper.Map, nameof(GetUserTimesheetsAsync), true);

        // A null pipeline result becomes an empty list, so callers never receive null.
        if (userTimesheets == null)
        {
            return new List<UserTimesheetEntity>();
        }

        // Runs on whichever source supplied the list, so cached and fresh results are linked in
        // the same way.
        await FillAdditionalFields(userTimesheets);

        return userTimesheets;
    }

    public async Task<UserTimesheetEntity> UpdateUserTimesheetAsync(UserTimesheetEntity userTimesheetEntity)
    {
        // OnCompleted writes the DTO returned by the service to the cache, adding it or replacing
        // the entry with the same id.
        return await CreateRequest<UserTimesheet, UserTimesheetDto, UserTimesheetEntity>().OnCompleted(SaveUserTimesheetAsync)
            .ExecuteAsync(async () =>
            {
                var userTimesheetDto = UserTimesheetMapper.Map(userTimesheetEntity);

                return await _userTimesheetService.UpdateUserTimesheetAsync(userTimesheetDto);
            }, UserTimesheetMapper.Map, nameof(UpdateUserTimesheetAsync), false);
    }

    public async Task<bool> DeleteUserTimesheetsAsync(params int[] userTimesheetIds)
    {
        // Only a true result clears cache entries; on false the cache is left as it was.
        var deleted = await _userTimesheetService.DeleteUserTimesheetsAsync(userTimesheetIds);
        if (deleted)
        {
            foreach (var userTimesheetId in userTimesheetIds)
            {
                // Each id is removed in its own awaited call, in the order given.
                await CacheService.RemoveAsync(userTimesheetId);
            }
        }

        return deleted;
    }

    private async Task<IList<UserTimesheetDto>> GetUserTimesheetsDtos(string username, DateTime fromDate, DateTime toDate)
    {
        return await _userTimesheetService.GetUserTimesheetsAsync(username, fromDate, toDate);
    }

    private async Task<IList<UserTimesheet>?> GetCachedUserTimesheetsAsync(bool ignoreCacheValidation, DateTime fromDate, DateTime toDate)
    {
        // The DateTimeOffset constructor takes the offset from each value's Kind: local and
        // unspecified values get the local offset, and UTC values get zero.
        var fromDateTimeOffset = new DateTimeOffset(fromDate);
        var toDateTimeOffset = new DateTimeOffset(toDate);

        // Both bounds are inclusive and only the start time is tested. With bounds 08:00 and
        // 17:00, an entry starting at exactly 17:00 matches even if it ends later, but one
        // starting at 17:01 does not.
        return (await CacheService.GetAsync(t => t.StartDateTime >= fromDateTimeOffset && t.StartDateTime <= toDateTimeOffset, ignoreCacheValidation))?.ToList();
    }

    private async Task SaveUserTimesheetsAsync(IList<UserTimesheetDto> userTimesheets)
    {
        // Saves run one after another, and each does its own lookup and write.
        foreach (var userTimesheetDto in userTimesheets)
        {
            await SaveUserTimesheetAsync(userTimesheetDto);
        }
    }

    private async Task SaveUserTimesheetAsync(UserTimesheetDto userTimesheetDto)
    {
        // The lookup by the DTO's id decides between adding and updating, so a record that is
        // already cached is replaced rather than duplicated.
        var existingCache = await CacheService.GetByAsync(userTimesheetDto.UserTimesheetId);

        if (existingCache == null)
        {
            await AddToCacheAsync(UserTimesheetMapper.ToCache(userTimesheetDto));
            return;
        }

        // The new cache object is built inside the callback from the DTO alone; existingCache only
        // decides which branch runs.
        await CacheService.UpdateAsync(() =>
        {
            return UserTimesheetMapper.ToCache(userTimesheetDto);
        });
    }

    private async Task FillAdditionalFields(IList<UserTimesheetEntity>? userTimesheets)
    {
        // Returning early skips the three manager calls when there is nothing to link.
        if (userTimesheets == null || !userTimesheets.Any())
        {
            return;
        }

        // The three lists are fetched once and scanned linearly for each timesheet.
        var activities = await _activityManager.GetActivityEntitiesAsync();
        var locations = await _locationManager.GetLocationsEntitiesAsync();
        var rotations = await _rotationManager.GetRotationsEntitiesAsync();

        foreach (var userTimesheet in userTimesheets)
        {
            // Matches are assigned without cloning, so timesheets with the same activity share one
            // ActivityEntity instance. When nothing matches, the property keeps whatever it
            // already held.
            var activity = activities.FirstOrDefault(a => a.ActivityId == userTimesheet.ActivityId);
            if (activity != null)
            {
                userTimesheet.Activity = activity;
            }

            var rotation = rotations.FirstOrDefault(a => a.RotationId == userTimesheet.RotationId);
            if (rotation != null)
            {
                userTimesheet.Rotation = rotation;
            }

            // LocationId is optional, so timesheets without one get no location lookup.
            if (userTimesheet.LocationId != null)
            {
                var location = locations.FirstOrDefault(l => l.LocationId == userTimesheet.LocationId.Value);
                if (location != null)
                {
                    userTimesheet.Location = location;
                }
            }
        }
    }
}
