/*
 * Gets the signed-in user's menu counters from the service and maps them to entities; a null
 * service result is logged and passed on as null.
 */
using RalriTec.Common.Data.Services;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.Menu.Api;
using RalriTec.Data.Menu.Manager.Entity;
using RalriTec.Data.Menu.Mapper;

namespace RalriTec.Data.Menu.Manager;

public class MainMenuItemsCountManager : IMainMenuItemsCountManager
{
    private readonly IMainMenuItemsCountService _mainMenuItemsCountService;
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly ILogService _logService;

    public MainMenuItemsCountManager(IMainMenuItemsCountService mainMenuItemsCountService, IAuthenticatorManager authenticatorManager, ILogService logService)
    {
        _mainMenuItemsCountService = mainMenuItemsCountService;
        _authenticatorManager = authenticatorManager;
        _logService = logService;
    }

    public async Task<IList<MainMenuItemCountEntity>> GetMainMenuItemsCount(CancellationToken cancellationToken)
    {
        var counts = await _mainMenuItemsCountService.GetMainMenuCounter(_authenticatorManager.Username, cancellationToken);
        if (counts == null)
        {
            _logService.LogError($"{nameof(MainMenuItemsCountManager)} {nameof(GetMainMenuItemsCount)} {nameof(counts)} is null");
            // Null stays distinct from an empty list, which is mapped and returned as an empty
            // result.
            return null;
        }

        // Copies each count DTO's MenuId and Count into a new entity list.
        return counts.Map();
    }
}
