// A stand-in for the game server, not the real one.
using System.Net;
using Zaltara.Client.BitSwarm.Rdp.Core;
using Zaltara.Client.Entities.Data;
using RdpEndPoint = Zaltara.Client.BitSwarm.Rdp.Data.EndPoint;

namespace Zaltara.Server
{
    /// <summary>
    /// One client address after its UDP init: the client's own datagram layer (RDPTransport: acks,
    /// ordering, fragments, resends, pongs) run from the server's side. What it delivers is a
    /// packet [header][payload] as the session's codec reads it; the frame goes to the server as
    /// coming from the user's session, and its replies go back on the channel it came on.
    /// </summary>
    internal sealed class UdpPeer
    {
        private readonly GameServer server;
        private readonly RDPTransport rdp;
        private readonly RdpEndPoint endPoint;

        public readonly Session Session;
        public readonly IPEndPoint Address;
        public DateTime LastDatagram = DateTime.UtcNow;

        public UdpPeer(UdpListener listener, GameServer server, Session session, IPEndPoint address, TransportConfig cfg)
        {
            this.server = server;
            Session = session;
            Address = address;
            endPoint = new RdpEndPoint(null, address);

            rdp = new RDPTransport(cfg)
            {
                IncomingDataHandler = OnData,
                OutgoingDataHandler = (data, _, _) => listener.SendTo(data, address),
                ReliableErrorHandler = msg => server.Log("udp " + address + ": " + msg)
            };

            rdp.Init();
        }

        public void DataReceived(byte[] data)
        {
            LastDatagram = DateTime.UtcNow;
            rdp.DataReceived(data, endPoint);
        }

        /// <summary>Sends a message on the channel of the mode given (raw, unreliable or reliable).</summary>
        public void Send(int controller, int action, ISFSObject obj, TxpMode mode)
        {
            rdp.SendData(Session.Codec.Encode(controller, action, obj, false), mode, endPoint);
        }

        public void Destroy()
        {
            rdp.Destroy();
        }

        private void OnData(byte[] data, RdpEndPoint sender, TxpMode mode)
        {
            Session.LastActivity = DateTime.UtcNow;
            Frame frame;

            try
            {
                frame = Session.Codec.DecodePayload(data[0], data[1..]);
            }
            catch (Exception e)
            {
                // Thrown out of here, it would stop the reliable channel's in-order delivery.
                server.Log("udp " + Address + ": bad packet, " + e.Message);
                return;
            }

            // Raw UDP messages start with the sender's user id; the session already names the user.
            if (frame.IsRaw)
                frame.Raw = frame.Raw[4..];

            frame.ReplyVia = (controller, action, obj) => Send(controller, action, obj, mode);
            server.Dispatch(Session, frame);
        }
    }
}
