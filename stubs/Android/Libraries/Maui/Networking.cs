// Stand-in: MAUI Essentials' connectivity (Microsoft.Maui.Networking) as the app calls it: network access
// follows the device's `network` switch.
using StandIn;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    Unknown,
    None,
    Internet,
}

public static class Connectivity
{
    public static NetworkAccess NetworkAccess => Device.Is("network") ? NetworkAccess.Internet : NetworkAccess.None;
}
