// Stand-in for Plugin.Connectivity (the device's network state): reports whether this machine
// has a network interface up (loopback counts: the app's servers run on this machine).
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.OperationalStatus == OperationalStatus.Up);
    }
}
