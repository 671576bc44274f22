/*
 * Base for reliable-ordered channels. It checks packets against the configured expiry time and
 * encodes and sends them, passing ack packets through already encoded. It delivers single or
 * reassembled packets to the transport's incoming handler.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;

namespace Zaltara.Client.BitSwarm.Rdp.Core;

internal abstract class BaseReliableChannel : BaseChannel, ReliableInternals
{
    public BaseReliableChannel(ITransport transport) : base(transport)
    {
        
    }

    /// <summary>
    /// Age is in milliseconds. A packet whose creation time was never set keeps -1, so its age is
    /// counted from zero time and it reads as expired.
    /// </summary>
    protected bool isExpired(RDPacket packet)
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - packet.GetCreationTime() > transport.GetCfg().packetBufferExpiryTime;
    }

    protected void triggerSendEvent(RDPacket packet)
    {
        byte[] data = null;

        // Ack packets skip encoding and are not counted by AddRtx.
        if (packet.GetHeader().IsAck())
        {
            // Already encoded, we put it in the data/payload field of the UDP packet for direct send.
            data = packet.GetData();
        }
        else
        {
            // Must encode
            data = preparePacketForSending(packet).Array();

            // Update supported QoS statistical information
            transport.AddRtx();
        }

        transport.OutgoingDataHandler.Invoke(data, packet.GetEndPoint(), TxpMode.RELIABLE_ORDERED);
    }

    internal override void DispatchPacket(RDPacket packet)
    {
        DispatchPacket(packet, 0);
    }

    /// <summary>
    /// Rejects a negative fragCount. The packet's payload, whole or reassembled, goes to the
    /// incoming handler in RELIABLE_ORDERED mode.
    /// </summary>
    internal override void DispatchPacket(RDPacket packet, int fragCount)
    {
        if (fragCount < 0)
        {
            throw new InvalidOperationException("fragCount cannot be negative: " + fragCount);
        }

        transport.IncomingDataHandler.Invoke(packet.GetData(), packet.GetEndPoint(), TxpMode.RELIABLE_ORDERED);
    }

    public abstract int GetPacketBufferSize();
    public abstract int GetFragBufferSize();

    public abstract List<string> GetBufferDump();
    public abstract List<string> GetFragBufferDump();
    public abstract List<string> GetUnAckedDump();
    public abstract List<int> GetUnAckedIds();
    public abstract long GetCurrentRTT();
}
