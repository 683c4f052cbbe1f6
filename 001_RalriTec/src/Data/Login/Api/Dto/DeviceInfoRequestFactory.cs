/*
 * Assembles a DeviceInfoRequest from the current device's platform details and the IP address
 * given by the registered IIpAddressProvider. Each property is read anew on every Produce call.
 */
using RalriTec.Common.Data.Helpers;
using RalriTec.Data.Login.PlatformService;

namespace RalriTec.Data.Login.Api.Dto;

public static class DeviceInfoRequestFactory
{
    /// <summary>
    /// Yields the manufacturer, a space, then the model name.
    /// </summary>
    private static string DeviceModel => DeviceInfo.Current.Manufacturer + $" {DeviceInfo.Current.Model}";
    private static string DeviceType => DeviceInfo.Current.Platform.ToString();
    private static string IpAddress => ServiceHelper.GetService<IIpAddressProvider>().IpAddress;
    private static string OsVersion => DeviceInfo.Current.VersionString;

    public static DeviceInfoRequest Produce(string username, string locationPermissionType)
    {
        return new DeviceInfoRequest(username, DeviceModel, DeviceType, IpAddress, OsVersion, locationPermissionType);
    }
}
