/*
 * Declares the Android launcher activity, which starts with the splash theme and sets up the
 * user-dialogs library with itself before the base MAUI creation runs.
 */
using System.Diagnostics;
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;

namespace RalriTec;

/// <summary>
/// For the listed configuration changes, Android keeps this activity instead of recreating it.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges =
    ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout |
    ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
        UserDialogs.Init(this);
        base.OnCreate(savedInstanceState);
    }
}
