/*
 * Asks for confirmation, then opens the share sheet with every file ILogService lists. Cancelling
 * returns early. Any exception from the dialog, the log lookup or the share goes to the Log
 * extension and is not rethrown.
 */
using Acr.UserDialogs;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Services;

namespace RalriTec.Common.Data.Helpers;

public static class ShareLogsHelper
{
    public static async Task AskShareLogsAsync()
    {
        try
        {
            var share = await UserDialogs.Instance.ConfirmAsync("Do you want to share the application logs?", "Share logs", "Share", "Cancel");
            if (!share)
                return;

            var files = ServiceHelper.GetService<ILogService>().GetLogFiles();
            await Share.RequestAsync(new ShareMultipleFilesRequest
            {
                Title = "RalriTec logs",
                Files = files.Select(file => new ShareFile(file)).ToList()
            });
        }
        catch (Exception e)
        {
            e.Log();
        }
    }
}
