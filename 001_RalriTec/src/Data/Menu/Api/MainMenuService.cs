/*
 * Fetches a user's main menu entries from the API.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.Menu.Api.Dto;

namespace RalriTec.Data.Menu.Api;

public class MainMenuService : IMainMenuService
{
    private readonly ITordaVexApi _tordaVexApi;

    public MainMenuService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<MainMenuItemDto>> GetMainMenuItemsAsync(string username)
    {
        var response = await _tordaVexApi.GetMainMenuItemsAsync(username);
        // A non-success status returns null rather than an empty list, so callers must check for
        // null.
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
