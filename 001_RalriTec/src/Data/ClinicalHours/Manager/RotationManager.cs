/*
 * Supplies the signed-in user's rotations as entity objects through the base manager's request
 * builder. The builder is given a read of the stored Rotation records mapped with
 * RotationMapper.ToEntities, a fallback read that passes ignoreCacheValidation true, a completion
 * step that replaces the stored records with the fetched DTOs, and the remote service call keyed
 * by the current username. BaseManager decides the order in which these run.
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
    public class RotationManager : BaseManager<Rotation>, IRotationManager
    {
        private readonly IRotationService _rotationService;
        private readonly IAuthenticatorManager _authenticatorManager;

        public RotationManager(
            ICacheService<Rotation> cacheService,
            Microsoft.Maui.Networking.IConnectivity connectivityService,

            IRotationService rotationService,
            IAuthenticatorManager authenticatorManager)
            : base(cacheService, connectivityService)
        {
            _rotationService = rotationService;
            _authenticatorManager = authenticatorManager;
        }

        /// <summary>
        /// The validity window handed to the base cache logic, taken from
        /// CacheConstants.RotationDuration instead of being fixed in this class.
        /// </summary>
        protected override int CacheDuration => CacheConstants.RotationDuration;

        public async Task<IList<RotationEntity>> GetRotationsEntitiesAsync()
        {
            // The username is read inside the lambda, so it is taken when the remote call runs;
            // the fallback maps its list with ToEntities and yields null if the read returns null.
            return await CreateRequest<IList<Rotation>, IList<RotationDto>, IList<RotationEntity>>()
                .WithCacheRequest(
                    () => GetCachedRotationsAsync(),
                    RotationMapper.ToEntities)
                .WithFallback(
                    async () => (await GetCachedRotationsAsync(ignoreCacheValidation: true))?.ToEntities())
                .OnCompleted(
                    SaveRotationsAsync)
                .ExecuteAsync(
                    () => GetRotationsDtos(_authenticatorManager.Username),
                    RotationMapper.Map,
                    nameof(GetRotationsEntitiesAsync));
        }

        private async Task<IList<RotationDto>> GetRotationsDtos(string username)
        {
            return await _rotationService.GetRotationsAsync(username);
        }

        /// <summary>
        /// The default false serves the normal cache path and the fallback passes true; ToList runs
        /// only on a non-null store result.
        /// </summary>
        private async Task<IList<Rotation>> GetCachedRotationsAsync(bool ignoreCacheValidation = false)
        {
            return (await CacheService.GetAsync(ignoreCacheValidation: ignoreCacheValidation))?.ToList();
        }

        private async Task SaveRotationsAsync(IList<RotationDto> rotations)
        {
            // Emptying the store first means a save leaves exactly the fetched rotations, without
            // stale entries from an earlier fetch.
            await CacheService.ClearAllAsync();

            await AddRangeToCacheAsync(rotations.ToCache());
        }
    }
}
