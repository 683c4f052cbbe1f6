// Stand-in for the phone itself: what a person sees (one line each on standard output) and what a person does to the device.
using System.Collections.Concurrent;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;

namespace StandIn;

public static class Phone
{
    public static List<string> Seen { get; } = new();

    public static void Show(string line)
    {
        lock (Seen) Seen.Add(line);
        Console.WriteLine(line);
    }

    // The phone has its documents folder, where the app writes its logs.
    static Phone() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

    /// <summary>
    /// Comes from an environment variable or the temp folder, not an app's private storage.
    /// </summary>
    public static string AppDataDirectory { get; set; } =
        Environment.GetEnvironmentVariable("RALRITEC_APPDATA") is { Length: > 0 } dir ? dir : Path.Combine(Path.GetTempPath(), "RalriTec");

    public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    public static bool LocationServicesEnabled { get; set; } = true;

    public static Location Location { get; private set; }
    public static event Action<Location> LocationChanged;

    public static void MoveTo(double latitude, double longitude)
    {
        var location = new Location(latitude, longitude);
        Location = location;
        LocationChanged?.Invoke(location);
    }

    public static void Shake() => Accelerometer.Shake();

    public static ConcurrentDictionary<string, PermissionStatus> PermissionAnswers { get; } = new();
    public static ConcurrentDictionary<string, PermissionStatus> PermissionStatuses { get; } = new();

    public static PermissionStatus CheckPermission(string permission) =>
        PermissionStatuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied;

    public static PermissionStatus RequestPermission(string permission)
    {
        if (CheckPermission(permission) == PermissionStatus.Granted) return PermissionStatus.Granted;
        // With no answer set, a request is granted without prompting, unlike a real phone.
        var answer = PermissionAnswers.TryGetValue(permission, out var a) ? a : PermissionStatus.Granted;
        Show($"Permission request: {permission} -> {answer}");
        return PermissionStatuses[permission] = answer;
    }

    public static bool ConfirmAnswer { get; set; } = true;

    public static string Clipboard { get; set; }
    public static List<string> OpenedUrls { get; } = new();
    public static List<string> SharedFiles { get; } = new();
}
