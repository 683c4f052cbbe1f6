/*
 * Supplies the signed-in user's predefined explanations as entity objects through the base
 * manager's request builder. The builder receives four pieces: a read of the stored
 * PredefinedExplanation records mapped with PredefinedExplanationMapper.ToEntities, a fallback
 * that repeats that read with ignoreCacheValidation true, a completion step that clears the store
 * and adds the fetched DTOs converted with ToCache, and the remote service call keyed by the
 * authenticator's current username. The order in which these pieces run, and which result is
 * returned, is set in BaseManager.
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
    public class PredefinedExplanationManager : BaseManager<PredefinedExplanation>, IPredefinedExplanationManager
    {
        private readonly IPredefinedExplanationService _predefinedExplanationService;
        private readonly IAuthenticatorManager _authenticatorManager;

        public PredefinedExplanationManager(
            ICacheService<PredefinedExplanation> cacheService,
            Microsoft.Maui.Networking.IConnectivity connectivityService,

            IPredefinedExplanationService predefinedExplanationService,
            IAuthenticatorManager authenticatorManager)
            : base(cacheService, connectivityService)
        {
            _predefinedExplanationService = predefinedExplanationService;
            _authenticatorManager = authenticatorManager;
        }

        /// <summary>
        /// Fixed at 1 here instead of a CacheConstants value; its unit is whatever the base class
        /// applies.
        /// </summary>
        protected override int CacheDuration => 1;

        public async Task<IList<PredefinedExplanationEntity>> GetPredefinedExplanationsAsync()
        {
            // The three type arguments name the cached record, the service DTO and the returned
            // entity; PredefinedExplanationMapper.Map is the DTO-to-entity conversion handed to
            // ExecuteAsync.
            return await CreateRequest<IList<PredefinedExplanation>, IList<PredefinedExplanationDto>, IList<PredefinedExplanationEntity>>()
                .WithCacheRequest(
                    () => GetCachedPredefinedExplanationsAsync(),
                    PredefinedExplanationMapper.ToEntities)
                .WithFallback(
                    async () => (await GetCachedPredefinedExplanationsAsync(ignoreCacheValidation: true))?.ToEntities())
                .OnCompleted(
                    SavePredefinedExplanationsAsync)
                .ExecuteAsync(
                    () => GetPredefinedExplanationsDtos(_authenticatorManager.Username),
                    PredefinedExplanationMapper.Map,
                    nameof(GetPredefinedExplanationsAsync));
        }

        private async Task<IList<PredefinedExplanationDto>> GetPredefinedExplanationsDtos(string username)
        {
            return await _predefinedExplanationService.GetPredefinedExplanationsAsync(username);
        }

        /// <summary>
        /// The default false serves the cache path and the fallback passes true; a null store
        /// result stays null instead of throwing.
        /// </summary>
        private async Task<IList<PredefinedExplanation>> GetCachedPredefinedExplanationsAsync(bool ignoreCacheValidation = false)
        {
            return (await CacheService.GetAsync(ignoreCacheValidation: ignoreCacheValidation))?.ToList();
        }

        private async Task SavePredefinedExplanationsAsync(IList<PredefinedExplanationDto> predefinedExplanations)
        {
            // Clearing before adding makes the store hold only the latest fetched explanations, so
            // none removed on the server linger.
            await CacheService.ClearAllAsync();

            await AddRangeToCacheAsync(predefinedExplanations.ToCache());
        }
    }
}
