// Stand-in for Microsoft.Maui.Essentials' Microsoft.Maui.Devices: the device is an Android phone.
namespace Microsoft.Maui.Devices;

public readonly struct DevicePlatform
{
    readonly string _name;
    DevicePlatform(string name) => _name = name;
    public static DevicePlatform Android { get; } = new("Android");
    public static DevicePlatform iOS { get; } = new("iOS");
    public override bool Equals(object obj) => obj is DevicePlatform other && other._name == _name;
    public override int GetHashCode() => _name?.GetHashCode() ?? 0;
    public override string ToString() => _name ?? "";
    public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
    public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
}

public interface IDeviceInfo
{
    DevicePlatform Platform { get; }
    string Manufacturer { get; }
    string Model { get; }
    string VersionString { get; }
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new AndroidPhone();
    public static DevicePlatform Platform => Current.Platform;
    public static string Manufacturer => Current.Manufacturer;
    public static string Model => Current.Model;
    public static string VersionString => Current.VersionString;

    /// <summary>
    /// Fixed answers: MAUI reports the running device, while this always reports the same Android
    /// phone.
    /// </summary>
    sealed class AndroidPhone : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Android;
        public string Manufacturer => "Google";
        public string Model => "Pixel 7";
        public string VersionString => "14";
    }
}
