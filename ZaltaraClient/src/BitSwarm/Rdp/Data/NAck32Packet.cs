/*
 * Acknowledgement carrying the highest received id plus the 32-bit history mask, encoded as flag
 * byte, id, then mask.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

internal class NAck32Packet
{
    /// <summary>
    /// 1 flag byte plus two 4-byte ints.
    /// </summary>
    public static int RDP_ACK_SIZE = 9;
    
    private readonly PacketHeader header;
    private readonly int seqId;
    private readonly int history;  // Previous 32 packets identifier

    /// <summary>
    /// Copies the id and mask at construction; later Updates to the history do not change this
    /// packet.
    /// </summary>
    public NAck32Packet(NAck32History nHist) : this(nHist.GetLastReceived(), nHist.Get())
    {
    }

    public NAck32Packet(int seqNum, int history)
    {
        header = new PacketHeader(true, true, true, false, false);
        seqId = seqNum;
        this.history = history;
    }

    public PacketHeader getHeader()
    {
        return header;
    }

    /// <summary>
    /// Reads id then mask; the header byte must already have been consumed.
    /// </summary>
    public static NAck32Packet decode(ByteBuffer bb)
    {
        int seqId = bb.GetInt32();
        int history = bb.GetInt32();

        return new NAck32Packet(seqId, history);
    }

    public int getSeqId()
    {
        return seqId;
    }

    public int getHistory()
    {
        return history;
    }

    public byte[] encode()
    {
        var bb = new ByteBuffer(RDP_ACK_SIZE);

        header.Encode(bb);
        bb.PutInt32(seqId);
        bb.PutInt32(history);

        return bb.Array();
    }

    public override string ToString()
    {
        return $"[ Seq: {seqId}, Hist:{NAck32History.ToBits(history)} ]";
    }
}
