/*
 * Supplies the signed-in user's rotation dates within a given date range as entity objects through
 * the base manager's request builder. The fromDate and toDate arguments flow both into the remote
 * service call and into a cache filter on StartDate. The filtered read feeds both the cache path
 * and the fallback, which passes ignoreCacheValidation true. After a fetch, the completion step
 * replaces the whole store with the returned DTOs.
 */
using RalriTec.Common.Data.Cache;
using RalriTec.Common.Data.Manager;
using RalriTec.Data.ClinicalHours.Api;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Cache;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Data.ClinicalHours.Mapper;
using RalriTec.Data.Login.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriTec.Data.ClinicalHours.Manager
{
    public class RotationDatesManager : BaseManager<RotationDates>, IRotationDatesManager
    {
        private readonly IRotationDatesService _rotationDatesService;
        private readonly IAuthenticatorManager _authenticatorManager;

        public RotationDatesManager(
            ICacheService<RotationDates> cacheService,
            Microsoft.Maui.Networking.IConnectivity connectivityService,

            IRotationDatesService rotationDatesService,
            IAuthenticatorManager authenticatorManager)
            : base(cacheService, connectivityService)
        {
            _rotationDatesService = rotationDatesService;
            _authenticatorManager = authenticatorManager;
        }

        /// <summary>
        /// Fixed at 1 here instead of a CacheConstants value; its unit is whatever the base class
        /// applies.
        /// </summary>
        protected override int CacheDuration => 1;

        public async Task<IList<RotationDatesEntity>> GetRotationDatesEntitiesAsync(DateTime fromDate, DateTime toDate)
        {
            // Both lambdas capture fromDate and toDate, so the cache read, the fallback and the
            // remote call all use the same range.
            return await CreateRequest<IList<RotationDates>, IList<RotationDatesDto>, IList<RotationDatesEntity>>()
                .WithCacheRequest(
                    () => GetCachedRotationDatesAsync(false, fromDate, toDate),
                    RotationDatesMapper.ToEntities)
                .WithFallback(
                    async () => (await GetCachedRotationDatesAsync(true, fromDate, toDate))?.ToEntities())
                .OnCompleted(
                    SaveRotationDatesAsync)
                .ExecuteAsync(
                    () => GetRotationDatesDtos(_authenticatorManager.Username, fromDate, toDate),
                    RotationDatesMapper.Map,
                    nameof(GetRotationDatesEntitiesAsync));
        }

        private async Task<IList<RotationDatesDto>> GetRotationDatesDtos(string username, DateTime fromDate, DateTime toDate)
        {
            return await _rotationDatesService.GetRotationsDatesAsync(username, fromDate, toDate);
        }

        /// <summary>
        /// Unlike the other cache reads here, the flag has no default and must be passed explicitly
        /// alongside the range.
        /// </summary>
        private async Task<IList<RotationDates>> GetCachedRotationDatesAsync(bool ignoreCacheValidation, DateTime fromDate, DateTime toDate)
        {
            // Convert DateTime to DateTimeOffset for comparison
            var fromDateTimeOffset = new DateTimeOffset(fromDate);
            // new DateTimeOffset(DateTime) takes its offset from the DateTime's Kind: Utc gives a
            // zero offset, while Local or Unspecified uses the local zone's offset for that
            // instant.
            var toDateTimeOffset = new DateTimeOffset(toDate);

            // Both ends are inclusive, and only StartDate is tested: a record starting exactly at
            // toDate is kept, and one starting just before fromDate is dropped.
            return (await CacheService.GetAsync(
                t => t.StartDate >= fromDateTimeOffset && t.StartDate <= toDateTimeOffset,
                ignoreCacheValidation: ignoreCacheValidation))?.ToList();
        }

        private async Task SaveRotationDatesAsync(IList<RotationDatesDto> rotationDates)
        {
            // ClearAllAsync empties the store of every record, not just those in the requested
            // range, so afterward the store holds only what this fetch returned, and a later query
            // for another range finds nothing cached for it.
            await CacheService.ClearAllAsync();

            await AddRangeToCacheAsync(rotationDates.ToCache());
        }
    }
}
