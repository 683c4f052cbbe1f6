// Stand-in for Microsoft.Maui.Essentials' Microsoft.Maui.ApplicationModel: app info, version tracking, browser, permissions (answered by StandIn.Phone).
using StandIn;

namespace Microsoft.Maui.ApplicationModel;

public static class AppInfo
{
    /// <summary>
    /// Fixed here; MAUI reads it from the app package.
    /// </summary>
    public static string VersionString => "1.0.0";
    public static string BuildString => "1";
    public static void ShowSettingsUI() => Phone.Show("Settings: app settings opened");
}

public static class VersionTracking
{
    public static string CurrentVersion => AppInfo.VersionString;
    public static string CurrentBuild => AppInfo.BuildString;
}

public static class Browser
{
    public static Task<bool> OpenAsync(string uri)
    {
        lock (Phone.OpenedUrls) Phone.OpenedUrls.Add(uri);
        Phone.Show($"Browser: {uri}");
        return Task.FromResult(true);
    }
}

/// <summary>
/// Only two of MAUI's statuses; MAUI also has Unknown, Disabled, Restricted and Limited.
/// </summary>
public enum PermissionStatus { Denied, Granted }

public static partial class Permissions
{
    public abstract class BasePermission { }
    public class LocationWhenInUse : BasePermission { }
    public class LocationAlways : BasePermission { }

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission =>
        Task.FromResult(Phone.CheckPermission(typeof(TPermission).Name));

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission =>
        Task.FromResult(Phone.RequestPermission(typeof(TPermission).Name));
}
