/*
 * Loads main menu items through the shared BaseManager request pipeline, combining a cached read,
 * a network call to IMainMenuService for the signed-in user, a fallback and a save step.
 */
using RalriTec.Common.Data.Cache;
using RalriTec.Common.Data.Manager;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.Menu.Api;
using RalriTec.Data.Menu.Api.Dto;
using RalriTec.Data.Menu.Cache;
using RalriTec.Data.Menu.Manager.Entity;
using RalriTec.Data.Menu.Mapper;
using Microsoft.Maui.Networking;

namespace RalriTec.Data.Menu.Manager;

public class MainMenuManager : BaseManager<MainMenuItem>, IMainMenuManager
{
    private readonly IMainMenuService _mainMenuService;
    private readonly IAuthenticatorManager _authenticatorManager;

    public MainMenuManager(
        ICacheService<MainMenuItem> cacheService,
        IConnectivity connectivityService,
        IMainMenuService mainMenuService,
        IAuthenticatorManager authenticatorManager)
        : base(cacheService, connectivityService)
    {
        _mainMenuService = mainMenuService;
        _authenticatorManager = authenticatorManager;
    }

    protected override int CacheDuration => CacheConstants.MainMenuItemDuration;

    public async Task<IList<MainMenuItemEntity>> GetMainMenuItemEntities()
    {
        // The cache request reads with validation. The fallback reads with validation ignored, so
        // expired items can still be returned, and it stays null when nothing is cached.
        return await CreateRequest<IList<MainMenuItem>, IList<MainMenuItemDto>, IList<MainMenuItemEntity>>()
            .WithCacheRequest(
                () => GetCachedMainMenuItemsAsync(),
                MainMenuItemMapper.ToEntities)
            .WithFallback(
                async () => (await GetCachedMainMenuItemsAsync(ignoreCacheValidation: true))?.ToEntities())
            .OnCompleted(
                SaveMainMenuItemsAsync)
            .ExecuteAsync(
                () => _mainMenuService.GetMainMenuItemsAsync(_authenticatorManager.Username),
                MainMenuItemMapper.Map,
                nameof(GetMainMenuItemEntities));
    }

    private async Task<IList<MainMenuItem>> GetCachedMainMenuItemsAsync(bool ignoreCacheValidation = false)
    {
        // ?.ToList keeps a null cache result null, so a miss is not turned into an empty list.
        return (await CacheService.GetAsync(ignoreCacheValidation: ignoreCacheValidation))?.ToList();
    }

    private async Task SaveMainMenuItemsAsync(IList<MainMenuItemDto> menuItems)
    {
        // Clears first so that items the service no longer returns don't stay in the cache next to
        // the new list.
        await CacheService.ClearAllAsync();
        await AddRangeToCacheAsync(menuItems.ToCache());
    }
}
