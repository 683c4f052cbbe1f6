/*
 * Fetches per-menu counters for a user through ITordaVexApi, passing the cancellation token along,
 * and returns null when the status is not successful.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Data.Menu.Api.Dto;

namespace RalriTec.Data.Menu.Api;

public class MainMenuItemsCountService : IMainMenuItemsCountService
{
    private readonly ITordaVexApi _tordaVexApi;

    public MainMenuItemsCountService(ITordaVexApi tordaVexApi)
    {
        _tordaVexApi = tordaVexApi;
    }

    public async Task<IList<MainMenuItemCountDto>> GetMainMenuCounter(string username, CancellationToken cancellationToken)
    {
        var response = await _tordaVexApi.GetMainMenuItemsCountAsync(username, cancellationToken);
        return response.IsSuccessStatusCode ? response.Content : null;
    }
}
