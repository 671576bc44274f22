/*
 * Shared base for RDP channels. It holds the transport and a logger, hands out outgoing sequence
 * ids, and encodes an RDPacket into a ByteBuffer laid out as header byte, optional frag header,
 * sequence id and payload. Subclasses supply receiving, sending, dispatching and teardown.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Core;

internal abstract class BaseChannel : Channel
{
    protected ITransport transport;
    protected ILogger log;
    protected bool isRTTProvider = false;

    /// <summary>
    /// Starts at -1 so the first NextOutSeq call returns 0.
    /// </summary>
    private int outSeqId = -1;

    public BaseChannel(ITransport transport)
    {
        this.transport = transport;
        this.log = ServiceProvider.GetLogger(GetType());
    }

    public abstract void Destroy();

    internal abstract void DispatchPacket(RDPacket packet);
    internal abstract void DispatchPacket(RDPacket packet, int fragCount);

    public abstract void DataReceived(UDPData data);
    public abstract void SendData(RDPacket data);

    public ITransport getTransport()
    {
        return transport;
    }

    /// <summary>
    /// Interlocked.Increment gives concurrent callers distinct ids.
    /// </summary>
    public int NextOutSeq()
    {
        return Interlocked.Increment(ref outSeqId);
    }

    public bool ProvidesRTT()
    {
        return isRTTProvider;
    }

    protected ByteBuffer preparePacketForSending(RDPacket packet)
    {
        var header = packet.GetHeader();
        var fragged = header.IsFrag();
        var raw = header.IsRaw();

        // Header size calculation
        int headerSize = 0;

        // Sizes: a raw packet is 1 flag byte; a non-fragmented one adds a 4-byte seq id (5); a
        // fragmented one adds the 4-byte frag header too (9). Example: a reliable fragment with
        // 100 bytes of data takes 9 + 100 = 109 bytes.
        if (raw)
        {
            // Raw headers only use the first headerByte
            headerSize = RDPacket.RDP_HEADER_MICRO_SIZE;
        }
        else
        {
            // Reliable or ordered packets have seqId
            headerSize = fragged ? RDPacket.RDP_HEADER_FULL_SIZE : RDPacket.RDP_HEADER_SMALL_SIZE;
        }

        headerSize += packet.GetDataSize();

        var buff = new ByteBuffer(headerSize);

        // Header type field
        packet.GetHeader().Encode(buff);

        // The write order must match the sizing above and the receiver's read order: flags, then
        // frag header, then seq id.
        if (raw == false)
        {
            // fragging -> Data frag field
            if (fragged)
                packet.GetFragHeader().Encode(buff);

            // packet id
            buff.PutInt32(packet.GetSeqId());
        }

        // actual data
        buff.Put(packet.GetData());

        return buff;
    }
}
