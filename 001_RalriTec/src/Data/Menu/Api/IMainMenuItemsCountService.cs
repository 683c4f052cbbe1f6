/*
 * Fetches main menu count DTOs for a username; the call can be cancelled with a token.
 */
using RalriTec.Data.Menu.Api.Dto;

namespace RalriTec.Data.Menu.Api;

public interface IMainMenuItemsCountService
{
    Task<IList<MainMenuItemCountDto>> GetMainMenuCounter(string username, CancellationToken cancellationToken);
}
