/*
 * Round-trip probes. Ping and pong are encoded once into two static two-byte arrays: a header with
 * only the ping flag, then 0 for ping or 1 for pong. Decode turns the marker byte back into a
 * packet.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

/// <summary>
/// Round-Trip-Time probe packet
/// </summary>
internal class PingPacket
{
    /// <summary>
    /// Static fields initialize in textual order. The size and header must stay above encodedPing
    /// and encodedPong, or Encode would see 0 and null.
    /// </summary>
    private static int RDP_PING_SIZE = RDPacket.RDP_HEADER_MICRO_SIZE + 1;
    private static PacketHeader header = new PacketHeader(false, false, false, false, true);
    private static byte[] encodedPing = new PingPacket(true).Encode();
    private static byte[] encodedPong = new PingPacket(false).Encode();

    private bool ping = false;

    private PingPacket(bool value)
    {
        ping = value;
    }

    public static byte[] GetEncodedPing()
    {
        // Returns the shared array itself, so writing into it changes every later ping.
        return encodedPing;
    }

    public static byte[] GetEncodedPong()
    {
        return encodedPong;
    }

    public bool IsPing()
    {
        return ping;
    }

    private byte[] Encode()
    {
        var bb = new ByteBuffer(RDP_PING_SIZE);

        header.Encode(bb);
        bb.Put((byte)(ping ? 0 : 1));

        return bb.Array();
    }

    public static PingPacket Decode(ByteBuffer bb)
    {
        // Any marker other than 0 decodes as a pong.
        var i = bb.Get();
        return new PingPacket(i == 0);
    }

    public override string ToString()
    {
        return $"{{ {(IsPing() ? "Ping" : "Pong")} }}";
    }
}
