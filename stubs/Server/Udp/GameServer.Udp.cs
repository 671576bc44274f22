// A stand-in for the game server, not the real one.
using System.Net;

namespace Zaltara.Server
{
    /// <summary>The UDP listener: started with the TCP one, on Settings.UdpPort (0 = a free port, written back).</summary>
    public sealed partial class GameServer
    {
        private UdpListener udp;

        private void StartUdp(IPAddress address)
        {
            udp = new UdpListener(this, address, Settings.UdpPort);
            Settings.UdpPort = udp.Port;
            Log("udp on " + Settings.Host + ":" + udp.Port);
        }
    }
}
