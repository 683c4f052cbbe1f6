using Acr.UserDialogs;
using Android.Content;
using Microsoft.Maui.Platform;
using RalriTec.Common.Data.Entities.Settings;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.UI.Enums.Generic;
using RalriTec.Data.Entities.Documents;
using RalriTec.Data.WebView.PlatformService;
using RalriTec.Resources.Languages;
using static Microsoft.Maui.ApplicationModel.Platform;

namespace RalriTec.Platforms.Android.Services;
/// <summary>
/// Opens a local file in another app through an ACTION_VIEW intent.
/// </summary>
public class DocumentPreviewService : IDocumentPreviewService
{
    //When extending AndroidX.core.content.FileProvider you need to have this authority in the form packageName.provider in order to work
    private const string ProviderSuffix = ".provider";

    public void Preview(FileEntity file)
    {
        try
        {
            var fileUri = GetFileUri(file.Path);

            var viewIntent = new Intent(Intent.ActionView);
            // file.Type is passed as the MIME type, which decides which apps can open the file.
            viewIntent.SetDataAndType(fileUri, file.Type);

            //Permission is needed to be granted temporarily for the other application to be able to open the file.
            viewIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);

            // With no current activity nothing is started and no error is shown.
            CurrentActivity?.StartActivity(viewIntent);
        }
        catch (ActivityNotFoundException ex)
        {
            // No installed app handles this MIME type.
            ex.Log();
            file.Delete(); //Allow to clean this document, so that the next time we download again
            UserDialogs.Instance.Alert(Strings.error_open_file_no_app_installed);
        }
        catch (Exception ex)
        {
            // Also reached when FileProvider rejects a path outside the provider's configured
            // paths.
            ex.Log();
            file.Delete(); //Allow to clean this document, so that the next time we download again
            UserDialogs.Instance.Alert(Strings.error_general);
        }
    }

    private global::Android.Net.Uri GetFileUri(string filePath)
    {
        var context = Platform.AppContext;

        //The shared directory is not url accessible. Therefore we need to use the provider in the manifest
        var authority = context.PackageName + ProviderSuffix;
        return AndroidX.Core.Content.FileProvider.GetUriForFile(context, authority, new Java.IO.File(filePath));
    }
}
