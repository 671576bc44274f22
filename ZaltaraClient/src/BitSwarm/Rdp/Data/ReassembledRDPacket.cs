/*
 * Packet built by joining fragments; the fragment count is set after construction.
 */
namespace Zaltara.Client.BitSwarm.Rdp.Data;

internal class ReassembledRDPacket : RDPacket
{
    private int fragCount;

    public ReassembledRDPacket(PacketHeader ph, int seqId, byte[] data) : base(ph, null, seqId, data)
    {
    }

    public int GetFragCount()
    {
        return fragCount;
    }

    public void SetFragCount(int fragCount)
    {
        this.fragCount = fragCount;
    }
}
