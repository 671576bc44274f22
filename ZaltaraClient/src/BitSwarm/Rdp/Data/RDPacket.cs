/*
 * Holds one message: flags, optional fragment header, sequence id, payload, remote endpoint and
 * creation time. Channels build it when sending and receiving, set endpoint and time through
 * setters, and size its encoding with the header constants here.
 */
namespace Zaltara.Client.BitSwarm.Rdp.Data;

/// <summary>
/// Represents a message with its header data and payload, before and after being encoded to byte array.
/// </summary>
internal class RDPacket
{
    /// <summary>
    /// Flags only (1 byte); flags plus 4-byte seq id (5); plus a 4-byte frag header (9).
    /// </summary>
    public static int RDP_HEADER_MICRO_SIZE = 1;
    public static int RDP_HEADER_SMALL_SIZE = 5;
    public static int RDP_HEADER_FULL_SIZE = 9;
    private readonly PacketHeader header;

    private FragHeader fragHeader;
    private int seqId;
    private byte[] data;

    private EndPoint endPoint;
    /// <summary>
    /// Stays -1 until SetCreationTime is called; isExpired then treats the packet as old.
    /// </summary>
    private long creationTime = -1;

    public RDPacket(PacketHeader ph, FragHeader fh, int seqId, byte[] data)
    {
        header = ph;
        fragHeader = fh;
        this.seqId = seqId;
        this.data = data;
    }

    public RDPacket(PacketHeader ph, int seqId, byte[] data) : this(ph, null, seqId, data)
    {
    }

    /// <summary>
    /// Leaves seqId 0 and fragHeader null.
    /// </summary>
    public RDPacket(PacketHeader ph, byte[] data)
    {
        header = ph;
        this.data = data;
    }

    public int GetSeqId()
    {
        return seqId;
    }

    public PacketHeader GetHeader()
    {
        return header;
    }

    public FragHeader GetFragHeader()
    {
        return fragHeader;
    }

    public byte[] GetData()
    {
        return data;
    }

    public void SetFragHeader(FragHeader fragHeader)
    {
        this.fragHeader = fragHeader;
    }

    public void SetSeqId(int seqId)
    {
        this.seqId = seqId;
    }

    /// <summary>
    /// data must be non-null here and in ToString.
    /// </summary>
    public int GetDataSize()
    {
        return data.Length;
    }

    public EndPoint GetEndPoint()
    {
        return endPoint;
    }

    public void SetEndPoint(EndPoint endPoint)
    {
        this.endPoint = endPoint;
    }

    public long GetCreationTime()
    {
        return creationTime;
    }

    public void SetCreationTime(long creationTime)
    {
        this.creationTime = creationTime;
    }

    public override string ToString()
    {
        return $"[Seq: {seqId}, Rel: {header.IsReliable()}, Frag: {(fragHeader != null ? fragHeader.ToString() : "--")}, Data: {data.Length}]";
    }
}
