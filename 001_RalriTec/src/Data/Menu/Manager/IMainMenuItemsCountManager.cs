/*
 * Returns main menu count entities without a username; the call can be cancelled with a token.
 */
using RalriTec.Data.Menu.Manager.Entity;

namespace RalriTec.Data.Menu.Manager;

public interface IMainMenuItemsCountManager
{
    Task<IList<MainMenuItemCountEntity>> GetMainMenuItemsCount(CancellationToken cancellationToken);
}
