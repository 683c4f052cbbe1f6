/*
 * Android application entry point: before the MAUI app is built it appends two mappings to the
 * Entry handler, then builds the app with the Android platform initializer.
 */
using Android.App;
using Android.Runtime;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace RalriTec.Platforms.Android;

[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {

    }

    protected override MauiApp CreateMauiApp()
    {
        ApplyCustomHandlerMappings();
        return MauiProgram.CreateMauiApp(new PlatformInitializer());
    }

    private void ApplyCustomHandlerMappings()
    {
        //Entries
        EntryHandler.Mapper.AppendToMapping("NoUnderline", (handler, entry) =>
        {
            if (entry is not Microsoft.Maui.Controls.Entry realEntry)
            {
                return;
            }

            // SetPadding takes raw pixels here: 16 on the left and zero on the other sides.
            handler.PlatformView.SetPadding(16, 0, 0, 0);
            // Replacing the native background with a plain color also drops the default EditText
            // underline drawable. A null BackgroundColor becomes transparent.
            handler.PlatformView.SetBackgroundColor((realEntry.BackgroundColor ?? Colors.Transparent).ToPlatform());
        });
        //Entries
        EntryHandler.Mapper.AppendToMapping("LeftPadding", (handler, entry) =>
        {
            handler.PlatformView.SetPadding(16, 0, 0, 0);
        });
    }
}
