/*
 * Platform-supplied IP address, exposed as a read-only string property.
 */
namespace RalriTec.Data.Login.PlatformService
{
    public interface IIpAddressProvider
    {
        string IpAddress { get; }
    }
}
