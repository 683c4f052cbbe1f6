using RalriTec.Data.Login.Manager;
using RalriTec.Data.Menu.Api;
using RalriTec.Data.Menu.Manager.Entity;
using RalriTec.Data.Menu.Mapper;

namespace RalriTec.Data.Menu.Manager;

public class MainMenuItemsCountManager : IMainMenuItemsCountManager
{
    private readonly IMainMenuItemsCountService _mainMenuItemsCountService;
    private readonly IAuthenticatorManager _authenticatorManager;

    public MainMenuItemsCountManager(IMainMenuItemsCountService mainMenuItemsCountService, IAuthenticatorManager authenticatorManager)
    {
        _mainMenuItemsCountService = mainMenuItemsCountService;
        _authenticatorManager = authenticatorManager;
    }

    public async Task<IList<MainMenuItemCountEntity>> GetMainMenuItemsCount(CancellationToken cancellationToken)
    {
        var counts = await _mainMenuItemsCountService.GetMainMenuCounter(_authenticatorManager.Username, cancellationToken);
        return counts?.Map();
    }
}
