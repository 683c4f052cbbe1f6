/*
 * Returns main menu entities and can invalidate the cache behind them.
 */
using RalriTec.Data.Menu.Manager.Entity;

namespace RalriTec.Data.Menu.Manager;

public interface IMainMenuManager
{
    Task<IList<MainMenuItemEntity>> GetMainMenuItemEntities();

    Task InvalidateCacheAsync();
}
