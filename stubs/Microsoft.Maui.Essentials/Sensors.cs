// Stand-in for Microsoft.Maui.Essentials' Microsoft.Maui.Devices.Sensors: location and shake, driven by StandIn.Phone.
using StandIn;

namespace Microsoft.Maui.Devices.Sensors;

public class Location
{
    public Location(double latitude, double longitude) => (Latitude, Longitude) = (latitude, longitude);
    public double Latitude { get; }
    public double Longitude { get; }
    public override bool Equals(object obj) => obj is Location other && other.Latitude == Latitude && other.Longitude == Longitude;
    public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
    public override string ToString() => $"{Latitude}, {Longitude}";
    public static bool operator ==(Location left, Location right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(Location left, Location right) => !(left == right);
}

/// <summary>
/// Empty here, unlike MAUI's enum with its accuracy levels.
/// </summary>
public enum GeolocationAccuracy { }
public enum GeolocationError { }
public class GeolocationRequest { }

public static class Geolocation
{
    /// <summary>
    /// Gives null when location services are off, where MAUI throws FeatureNotEnabledException; no
    /// permission is checked.
    /// </summary>
    public static Task<Location> GetLocationAsync() =>
        Task.FromResult(Phone.LocationServicesEnabled ? Phone.Location : null);
}

public enum SensorSpeed { Default }

public static class Accelerometer
{
    public static event EventHandler ShakeDetected;
    public static bool IsMonitoring { get; private set; }
    public static void Start(SensorSpeed sensorSpeed) => IsMonitoring = true;
    public static void Stop() => IsMonitoring = false;

    internal static void Shake()
    {
        if (IsMonitoring) ShakeDetected?.Invoke(null, EventArgs.Empty);
    }
}
