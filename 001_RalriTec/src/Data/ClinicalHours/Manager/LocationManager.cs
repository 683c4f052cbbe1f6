/*
 * Supplies the signed-in user's locations as entity objects through the base manager's request
 * builder. The builder is given a read of the stored Location records mapped to entities, a
 * fallback read that passes ignoreCacheValidation true, a completion step that wipes the store and
 * refills it from the fetched DTOs, and the remote call keyed by the current username. The
 * Location alias ties the generic cache and base types to the cache-layer record.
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
using Location = RalriTec.Data.ClinicalHours.Cache.Location;

namespace RalriTec.Data.ClinicalHours.Manager
{
    public class LocationManager : BaseManager<Location>, ILocationManager
    {
        private readonly ILocationService _locationService;
        private readonly IAuthenticatorManager _authenticatorManager;

        public LocationManager(
            ICacheService<Location> cacheService,
            Microsoft.Maui.Networking.IConnectivity connectivityService,

            ILocationService locationService,
            IAuthenticatorManager authenticatorManager)
            : base(cacheService, connectivityService)
        {
            _locationService = locationService;
            _authenticatorManager = authenticatorManager;
        }

        /// <summary>
        /// Fixed at 1 here instead of a CacheConstants value; the unit is whatever the base class
        /// applies to CacheDuration.
        /// </summary>
        protected override int CacheDuration => 1;

        public async Task<IList<LocationEntity>> GetLocationsEntitiesAsync()
        {
            // The username is read inside the lambda, at the moment the remote call runs; the
            // fallback maps its cached list with ToEntities and yields null when that read returns
            // null.
            return await CreateRequest<IList<Location>, IList<LocationDto>, IList<LocationEntity>>()
                .WithCacheRequest(
                    () => GetCachedLocationsAsync(),
                    LocationMapper.ToEntities)
                .WithFallback(
                    async () => (await GetCachedLocationsAsync(ignoreCacheValidation: true))?.ToEntities())
                .OnCompleted(
                    SaveLocationAsync)
                .ExecuteAsync(
                    () => GetLocationsDtos(_authenticatorManager.Username),
                    LocationMapper.Map,
                    nameof(GetLocationsEntitiesAsync));
        }

        private async Task<IList<LocationDto>> GetLocationsDtos(string username)
        {
            return await _locationService.GetLocationsAsync(username);
        }

        /// <summary>
        /// The default false serves the normal cache path, and the fallback passes true; ToList
        /// runs only when the store returns a non-null sequence.
        /// </summary>
        private async Task<IList<Location>> GetCachedLocationsAsync(bool ignoreCacheValidation = false)
        {
            return (await CacheService.GetAsync(ignoreCacheValidation: ignoreCacheValidation))?.ToList();
        }

        private async Task SaveLocationAsync(IList<LocationDto> locations)
        {
            // The whole store is emptied first, so after a save it holds exactly the locations
            // just fetched.
            await CacheService.ClearAllAsync();

            await AddRangeToCacheAsync(locations.ToCache());
        }
    }
}
