/*
 * Fragment block id and total count, written as an unsigned 16-bit id then a signed 16-bit count:
 * four bytes. Decode reads them in the same order.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

/// <summary>
/// Fragmentation information
/// </summary>
internal class FragHeader
{
    private ushort fragId;
    private short totFrags;

    public static FragHeader Decode(ByteBuffer bb)
    {
        var fragId = bb.GetUInt16();
        var totFrags = bb.GetInt16();

        return new FragHeader(fragId, totFrags);
    }

    public FragHeader(ushort fragId, short totFrags)
    {
        this.fragId = fragId;
        this.totFrags = totFrags;
    }

    /// <summary>
    /// The id is widened to int, in the range 0 to 65535.
    /// </summary>
    public int GetId()
    {
        return fragId;
    }

    public short GetTotFrags()
    {
        return totFrags;
    }

    public void Encode(ByteBuffer bb)
    {
        bb.PutUInt16(fragId);
        bb.PutInt16(totFrags);
    }

    public override string ToString()
    {
        return $"(i:{fragId}, t:{totFrags})";
    }
}
