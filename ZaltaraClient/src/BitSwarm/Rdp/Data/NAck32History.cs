/*
 * Records, as a 32-bit mask, which packets just before the highest received id have arrived. Newer
 * ids move lastReceived forward and shift the mask right; late ids set a bit. NAck32Packet sends
 * the mask together with lastReceived.
 */
using System.Data;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

internal class NAck32History
{
    /// <summary>
    /// window size in bits
    /// </summary>
    public static readonly int BIT_SIZE = 32;

    public static readonly int BIT_MIN_POS = 0;
    public static readonly int BIT_MAX_POS = 31;

    private int history;

    /// <summary>
    /// -1 means nothing has been received yet; the first Update only stores the id.
    /// </summary>
    private int lastReceived = -1;

    internal int GetLastReceived()
    {
        return lastReceived;
    }

    internal int Get()
    {
        return history;
    }

    internal void Update(int newPacketId)
    {
        if (lastReceived == -1)
        {
            // never initialized
            lastReceived = newPacketId;
        }
        else
        {
            // Late packet: offset 1 sets bit 31 and offset 32 sets bit 0. Anything older is
            // ignored, and a repeat of lastReceived changes nothing.
            if (newPacketId < lastReceived)
            {
                int offset = lastReceived - newPacketId;

                if (offset <= BIT_SIZE)
                {
                    SetBit(BIT_SIZE - offset, true);
                }
            }
            else if (newPacketId > lastReceived)
            {
                // >>>= is an unsigned shift, so zeros enter from the left. Setting bit 31 marks
                // the old lastReceived. Example: last 10, new 13: one shift, bit 31 set, then two
                // more shifts for ids 11 and 12. Id 10 ends at bit 29, and bits 30 and 31 stay
                // clear.
                history >>>= 1;

                SetBit(BIT_MAX_POS, true);

                // Shift bits when gaps are detected
                int missingPackets = newPacketId - lastReceived - 1;

                if (missingPackets > 0 && missingPackets <= BIT_MAX_POS)
                {
                    history >>>= missingPackets;
                }
                else if (missingPackets > BIT_MAX_POS)
                {
                    // A gap of 32 or more leaves no received id inside the window, so the mask
                    // clears.
                    history = 0;
                }

                lastReceived = newPacketId;
            }
        }
    }

    /// <summary>
    /// Rejects positions outside 0 to 31 and returns the updated mask.
    /// </summary>
    private int SetBit(int index, bool state)
    {
        if (index > BIT_MAX_POS || index < BIT_MIN_POS)
        {
            throw new InvalidConstraintException("Invalid bitpos: " + index);
        }

        if (state)
        {
            history |= 1 << index;
        }
        else
        {
            history &= ~(1 << index);
        }

        return history;
    }

    private int flipBit(int index)
    {
        history ^= 1 << index;
        return history;
    }

    /// <summary>
    /// min(lastReceived, 32) minus 1. Example: lastReceived 5 gives 4. Used only for the caret
    /// position in dump.
    /// </summary>
    private int limit()
    {
        return (lastReceived >= BIT_SIZE ? BIT_SIZE : lastReceived) - 1;
    }

    public override string ToString()
    {
        return $"{ToBits(history)} (last: {lastReceived}), base10: {history}";
    }

    internal string dump()
    {
        string bits = ToString();
        int limit = this.limit();
        string arrow = "";

        if (limit > 0)
        {
            // The caret is followed by the limit value and is omitted when the limit is 0 or less.
            arrow = new string(' ', limit) + '^' + limit;
        }

        return string.Format("LastId: {0}\n{1}\n{2}", lastReceived, bits, arrow);
    }

    internal static string ToBits(int value)
    {
        // Negative values already give 32 digits in two's complement; others are zero-padded to
        // 32.
        var b = Convert.ToString(value, 2);
        // pad left with zeros
        if (b.Length < BIT_SIZE) return new string('0', BIT_SIZE - b.Length) + b;
        return b;
    }
}
