/*
 * Carries the device details posted to the server: user, device model and type, IP address, OS
 * version and location permission state. DeviceInfoRequestFactory fills it from the running
 * device.
 */
using Newtonsoft.Json;

namespace RalriTec.Data.Login.Api.Dto;

public class DeviceInfoRequest
{
    public DeviceInfoRequest(
        string userName, 
        string deviceModel, 
        string deviceType, 
        string ipAddress, 
        string osVersion, 
        string locationPermissionType)
    {
        UserName = userName;
        DeviceModel = deviceModel;
        DeviceType = deviceType;
        IpAddress = ipAddress;
        OsVersion = osVersion;
        LocationPermissionType = locationPermissionType;
    }

    public string UserName { get; set; }
    public string DeviceModel { get; set; }
    public string DeviceType { get; set; }

    /// <summary>
    /// The JSON key here is set explicitly rather than taken from the property name, and it must
    /// stay exactly what the server reads.
    /// </summary>
    [JsonProperty("IPAddresss")]
    public string IpAddress { get; set; }

    [JsonProperty("osVersion")]
    public string OsVersion { get; set; }

    public string LocationPermissionType { get; set; }
}
