// Stand-in for Microsoft.Maui.Essentials' Microsoft.Maui.Networking: network access as StandIn.Phone sets it.
using StandIn;

namespace Microsoft.Maui.Networking;

/// <summary>
/// MAUI also has Unknown, Local and ConstrainedInternet.
/// </summary>
public enum NetworkAccess { None, Internet }

public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }
}

public static class Connectivity
{
    public static IConnectivity Current { get; } = new PhoneConnectivity();
    public static NetworkAccess NetworkAccess => Phone.NetworkAccess;

    sealed class PhoneConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => Phone.NetworkAccess;
    }
}
