// A stand-in for the game server, not the real one.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Zaltara.Client.BitSwarm.Rdp.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Server
{
    /// <summary>
    /// The UDP side: one socket on the UDP port. A datagram from an unknown address must be the
    /// client's init ([0x00][0x00][0x0020][{"h", "u"}], no RDP header); it is answered from this
    /// socket with the init reply ("rc", "ms", "uk"), also without RDP header, and the address is
    /// mapped to the user "u" names. Every later datagram from that address goes to its peer's
    /// datagram layer. A peer is dropped when its session closes, when its user inits again from
    /// another address, or when it has been silent longer than the idle time it was given.
    /// </summary>
    internal sealed class UdpListener : IDisposable
    {
        /// <summary>"ms": seconds without a datagram before client and server give the peer up.</summary>
        private static readonly byte MaxIdleSeconds = 20;

        private readonly GameServer server;
        private readonly UdpClient socket;
        private readonly ConcurrentDictionary<IPEndPoint, UdpPeer> peers = new ConcurrentDictionary<IPEndPoint, UdpPeer>();
        private readonly Timer sweeper;
        private volatile bool closed;

        public readonly int Port;

        public UdpListener(GameServer server, IPAddress address, int port)
        {
            this.server = server;
            socket = new UdpClient(new IPEndPoint(address, port));
            Port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            new Thread(ReadLoop) { IsBackground = true, Name = "udp-listener" }.Start();
            sweeper = new Timer(_ => Sweep(), null, 1000, 1000);
        }

        /// <summary>The datagram layer's settings sent in "rc" and used by the server's side too.</summary>
        private static TransportConfig Config()
        {
            // Resent up to 5 times (50, 75, 112... ms); buffered out-of-order packets wait 1 s.
            return new TransportConfig { reliableImpl = TransportConfig.ReliableImpl.ACK_ACTIVE, maxRtxAttempts = 6, packetBufferExpiryTime = 1000 };
        }

        public void Dispose()
        {
            closed = true;
            sweeper.Dispose();
            socket.Close();

            foreach (UdpPeer p in peers.Values)
                p.Destroy();

            peers.Clear();
        }

        public void SendTo(byte[] data, IPEndPoint to)
        {
            try
            {
                socket.Send(data, data.Length, to);
            }
            catch (Exception e)
            {
                if (!closed)
                    server.Log("udp send failed: " + e.Message);
            }
        }

        private void ReadLoop()
        {
            while (!closed)
            {
                try
                {
                    IPEndPoint from = null;
                    byte[] data = socket.Receive(ref from);

                    if (peers.TryGetValue(from, out UdpPeer peer))
                        peer.DataReceived(data);
                    else
                        OnInit(data, from);
                }
                catch (Exception e)
                {
                    if (!closed)
                        server.Log("udp datagram dropped: " + e.Message);
                }
            }
        }

        private void OnInit(byte[] data, IPEndPoint from)
        {
            Frame f = new FrameCodec(0).DecodePayload(data[0], data[1..]);

            if (f.Controller != 0 || f.Action != BaseRequest.UdpInit)
                return;

            int userId = f.Params.GetInt(UdpInitRequest.KEY_USER) ?? -1;
            Session session;

            lock (server.Zone)
                session = server.Zone.UserById(userId)?.Session;

            if (session == null || session.IsClosed)
            {
                server.Log("udp init from " + from + " for unknown user " + userId);
                return;
            }

            foreach (UdpPeer old in peers.Values.Where(p => p.Session == session).ToList())
                Remove(old);

            TransportConfig cfg = Config();
            UdpPeer peer = new UdpPeer(this, server, session, from, cfg);
            peers[from] = peer;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutByteArray(UdpInitRequest.KEY_RDP_CFG, cfg.serialize());
            o.PutByte(UdpInitRequest.KEY_MAX_IDLE_SECS, MaxIdleSeconds);
            o.PutBool(UdpInitRequest.KEY_UDP_KEEPALIVE, true);
            SendTo(session.Codec.Encode(0, BaseRequest.UdpInit, o, false), from);
            server.Log("udp init from " + from + " for user " + userId);
        }

        private void Sweep()
        {
            DateTime now = DateTime.UtcNow;

            foreach (UdpPeer p in peers.Values)
            {
                if (p.Session.IsClosed || (now - p.LastDatagram).TotalSeconds > MaxIdleSeconds)
                    Remove(p);
            }
        }

        private void Remove(UdpPeer peer)
        {
            if (peers.TryRemove(new KeyValuePair<IPEndPoint, UdpPeer>(peer.Address, peer)))
                peer.Destroy();
        }
    }
}
