using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

/// <summary>
/// Holds the raw data received by the underlying UDP Channel.
/// </summary>
internal class UDPData
{
    private readonly PacketHeader header;
    /// <summary>
    /// Positioned after the header byte. Readers consume the rest.
    /// </summary>
    private readonly ByteBuffer buff;
    private readonly EndPoint endPoint;

    public UDPData(PacketHeader header, ByteBuffer buff, EndPoint endPoint)
    {
        this.header = header;
        this.buff = buff;
        this.endPoint = endPoint;
    }

    public PacketHeader Header => header;

    public ByteBuffer Buff => buff;

    public EndPoint EndPoint => endPoint;
}
