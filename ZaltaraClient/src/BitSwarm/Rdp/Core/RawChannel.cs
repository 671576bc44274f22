/*
 * Channel for plain UDP with no acks or buffering. Incoming bytes become a packet with seq id -1
 * and go straight to the incoming handler. Outgoing packets are encoded and go to the outgoing
 * handler. Both directions update byte and packet counters.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;

namespace Zaltara.Client.BitSwarm.Rdp.Core;

internal class RawChannel : BaseChannel
{
    public RawChannel(ITransport transport) : base(transport)
    {
    }

    public override void DataReceived(UDPData data)
    {
        var bb = data.Buff;

        // Read rest of the data buffer
        byte[] payload = new byte[bb.Capacity() - bb.Position()];

        bb.Get(payload);

        // Wraps data in a packet
        var packet = new RDPacket(data.Header, null, -1, payload);
        packet.SetEndPoint(data.EndPoint);

        transport.AddInBytes(payload.Length);
        transport.AddInPacket();

        transport.IncomingDataHandler.Invoke(packet.GetData(), packet.GetEndPoint(), TxpMode.RAW_UDP);
    }

    public override void SendData(RDPacket packet)
    {
        var bb = preparePacketForSending(packet);

        // The count includes the header bytes, not just the payload.
        transport.AddOutBytes(bb.Array().Length);
        transport.AddOutPacket();

        transport.OutgoingDataHandler.Invoke(bb.Array(), packet.GetEndPoint(), TxpMode.RAW_UDP);
    }

    public override void Destroy()
    {
    }
    /// <summary>
    /// Dispatching is only for reliable channels; both overloads throw.
    /// </summary>
    internal override void DispatchPacket(RDPacket packet)
    {
        throw new Exception("Not suppoerted");
    }

    internal override void DispatchPacket(RDPacket packet, int fragCount)
    {
        throw new Exception("Not suppoerted");
    }

}
