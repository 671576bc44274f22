/*
 * Packs five flags into one header byte: reliable 128, ordered 64, ack 32, frag 16, ping 8. The
 * low three bits are neither written nor read, and Encode and Decode use the same masks, so a
 * header survives a round trip.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

/// <summary>
/// Indicates the reliability and a few other properties of the packet data.
/// </summary>
internal class PacketHeader
{
    private bool reliable;
    private bool ordered;
    private bool ack;
    private bool frag;
    private bool ping;

    /// <summary>
    /// Used only by Decode's object initializer.
    /// </summary>
    private PacketHeader()
    {
    }

    public PacketHeader(bool reliable, bool ordered, bool ack, bool frag, bool ping)
    {
        this.reliable = reliable;
        this.ordered = ordered;
        this.ack = ack;
        this.frag = frag;
        this.ping = ping;
    }

    public static PacketHeader Decode(ByteBuffer bb)
    {
        // Consumes exactly one byte from the buffer.
        var b = bb.Get();

        return new PacketHeader
        {
            reliable = (b & 128) > 0,
            ordered = (b & 64) > 0,
            ack = (b & 32) > 0,
            frag = (b & 16) > 0,
            ping = (b & 8) > 0
        };
    }

    public bool IsAck()
    {
        return ack;
    }

    public bool IsFrag()
    {
        return frag;
    }

    public bool IsOrdered()
    {
        return ordered;
    }

    public bool IsReliable()
    {
        return reliable;
    }

    public bool IsPing()
    {
        return ping;
    }

    /// <summary>
    /// if not reliable and not ordered, then it's true
    /// </summary>
    public bool IsRaw()
    {
        return reliable == false && ordered == false;
    }

    /// <summary>
    /// Example: reliable, ordered and ack set gives 128 + 64 + 32 = 224.
    /// </summary>
    private byte ToByte()
    {
        byte bt = 0;

        if (reliable)
            bt |= 128;
        if (ordered)
            bt |= 64;
        if (ack)
            bt |= 32;
        if (frag)
            bt |= 16;
        if (ping)
            bt |= 8;

        return bt;
    }

    public void Encode(ByteBuffer bb)
    {
        bb.Put(ToByte());
    }

    public override string ToString()
    {
        return $"[ Rel: {reliable}, Ord: {ordered}, Ack: {ack}, Frg: {frag}, Png: {ping} ]";
    }
}
