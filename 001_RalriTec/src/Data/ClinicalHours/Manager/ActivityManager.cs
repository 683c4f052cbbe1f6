/*
 * Supplies the signed-in user's activities as entity objects by building one request through the
 * base manager's builder. The builder is given a cache read mapped to entities, a fallback that
 * repeats the read with ignoreCacheValidation set to true, a completion step that replaces the
 * stored Activity records with the fetched DTOs, and the remote call keyed by the authenticator's
 * username. BaseManager decides the order in which these pieces run.
 */
using RalriTec.Common.Data.Cache;
using RalriTec.Common.Data.Manager;
using RalriTec.Data.ClinicalHours.Api;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Cache;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Data.ClinicalHours.Mapper;
using RalriTec.Data.Login.Manager;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriTec.Data.ClinicalHours.Manager
{
    public class ActivityManager : BaseManager<Activity>, IActivityManager
    {
        private readonly IActivityService _activityService;
        private readonly IAuthenticatorManager _authenticatorManager;

        public ActivityManager(
            ICacheService<Activity> cacheService,
            Microsoft.Maui.Networking.IConnectivity connectivityService,

            IActivityService activityService,
            IAuthenticatorManager authenticatorManager)
            : base(cacheService, connectivityService)
        {
            _activityService = activityService;
            _authenticatorManager = authenticatorManager;
        }

        /// <summary>
        /// The validity window handed to the base cache logic; its value comes from
        /// CacheConstants.ActivityDuration rather than being fixed here.
        /// </summary>
        protected override int CacheDuration => CacheConstants.ActivityDuration;

        public async Task<IList<ActivityEntity>> GetActivityEntitiesAsync()
        {
            // The username is read inside the lambda, so it is taken when the remote call runs,
            // not when the request is built; nameof passes this method's name to ExecuteAsync as a
            // string label.
            return await CreateRequest<IList<Activity>, IList<ActivityDto>, IList<ActivityEntity>>()
                .WithCacheRequest(
                    () => GetCachedActivitiesAsync(),
                    ActivityMapper.ToEntities)
                .WithFallback(
                    async () => (await GetCachedActivitiesAsync(ignoreCacheValidation: true))?.ToEntities())
                .OnCompleted(
                    SaveActivitiesAsync)
                .ExecuteAsync(
                    () => GetActivitiesDtos(_authenticatorManager.Username),
                    ActivityMapper.Map,
                    nameof(GetActivityEntitiesAsync));
        }

        private async Task<IList<ActivityDto>> GetActivitiesDtos(string username)
        {
            return await _activityService.GetActivitiesAsync(username);
        }

        /// <summary>
        /// One optional flag lets this read serve the normal cache path (false) and the fallback
        /// (true); the null-conditional means a null store result comes back as null instead of
        /// throwing.
        /// </summary>
        private async Task<IList<Activity>> GetCachedActivitiesAsync(bool ignoreCacheValidation = false)
        {
            return (await CacheService.GetAsync(ignoreCacheValidation: ignoreCacheValidation))?.ToList();
        }

        private async Task SaveActivitiesAsync(IList<ActivityDto> activities)
        {
            // Clearing before adding leaves the store holding only the set just fetched, rather
            // than a mix of old and new records.
            await CacheService.ClearAllAsync();

            await AddRangeToCacheAsync(activities.ToCache());
        }
    }
}
