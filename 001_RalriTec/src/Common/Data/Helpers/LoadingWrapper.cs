/*
 * Shows the loading indicator while a task already running is awaited. The finally block hides it
 * even when the task faults, and the exception still reaches the caller.
 */
using RalriTec.Common.Data.Services;

namespace RalriTec.Common.Data.Helpers;

public static class LoadingWrapper
{
    public static async Task WrapWithLoading(Task task)
    {
        var navigationService = ServiceHelper.GetService<INavigationService>();
        navigationService.ShowLoading();
        try
        {
            await task;
        }
        finally
        {
            navigationService.HideLoading();
        }
    }
}
