/*
 * Fetches main menu item DTOs for a username as a list.
 */
using RalriTec.Data.Menu.Api.Dto;

namespace RalriTec.Data.Menu.Api;

public interface IMainMenuService
{
    Task<IList<MainMenuItemDto>> GetMainMenuItemsAsync(string username);
}
