/*
 * Acknowledges one sequence id: a header byte with the reliable, ordered and ack flags, then the
 * 4-byte id.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

internal class AckPacket
{
    /// <summary>
    /// 1 flag byte plus a 4-byte id.
    /// </summary>
    public static int RDP_ACK_SIZE = 5;

    private readonly PacketHeader header;
    private readonly int seqId;

    public AckPacket(int seqNum)
    {
        header = new PacketHeader(true, true, true, false, false);
        seqId = seqNum;
    }

    public PacketHeader GetHeader()
    {
        return header;
    }

    /// <summary>
    /// Reads only the id, so the header byte must already have been consumed.
    /// </summary>
    public static AckPacket decode(ByteBuffer bb)
    {
        int seqId = bb.GetInt32();

        return new AckPacket(seqId);
    }

    public int GetSeqId()
    {
        return seqId;
    }

    public byte[] Encode()
    {
        var bb = new ByteBuffer(RDP_ACK_SIZE);

        header.Encode(bb);
        bb.PutInt32(seqId);

        return bb.Array();
    }

    public override string ToString()
    {
        return $"{{ SeqNum: {seqId} }}";
    }
}
