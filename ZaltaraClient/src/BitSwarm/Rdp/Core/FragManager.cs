/*
 * Splits outgoing payloads larger than the MTU into fragment packets. On receive, it buffers
 * fragments until a run with one fragment id is complete, then joins them and passes the result to
 * the owning channel's DispatchPacket. EnqueueFrag locks the instance, so adding, scanning and
 * removing happen one caller at a time. Reassembly only counts consecutive buffer entries, so
 * fragments of one block must arrive next to each other.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Core;

/// <summary>
/// Handles packet fragmentation/reassembly.
/// </summary>
internal class FragManager
{
    /// <summary>
    /// Incremented with Interlocked and cast to ushort, so ids wrap from 65535 back to 0.
    /// </summary>
    private volatile int fragIdGen = 0;
    /// <summary>
    /// Received fragments in arrival order; changed only under lock(this).
    /// </summary>
    private List<RDPacket> fragBuffer;

    private ILogger log;

    private BaseReliableChannel channel;
    private TransportConfig cfg;

    public FragManager(BaseReliableChannel channel)
    {
        fragBuffer = new List<RDPacket>();
        this.channel = channel;
        this.cfg = channel.getTransport().GetCfg();
        this.log = ServiceProvider.GetLogger(GetType());
    }

    public void EnqueueFrag(RDPacket packet)
    {
        lock (this)
        {
            // Checked before adding, so a full buffer rejects every further fragment until a block
            // completes or is dropped.
            if (fragBuffer.Count >= cfg.fragBufferLimit)
            {
                throw new RDPException("Frag buffer limit exceeded: " + cfg.fragBufferLimit);
            }

            fragBuffer.Add(packet);
            AnalyzeFrags();
        }
    }

    /// <summary>
    /// Each checkPacketIsComplete call returns the next index to inspect. After it reassembles or
    /// drops a run, it returns that run's start, since the entries there were removed. An
    /// unfinished trailing run returns Count, which ends the loop.
    /// </summary>
    private void AnalyzeFrags()
    {
        // Search for sequences of packets with the same fragId
        int i = 0;

        while (i < fragBuffer.Count)
        {
            var pack = fragBuffer[i];

            i = checkPacketIsComplete(pack, i);
        }
    }

    /// <summary>
    /// Counts entries after pos that share firstFrag's id. Example: totFrags 3 and buffer
    /// [A1,A2,A3]: the count reaches 3 at index 2, range [0,3) is reassembled, and 0 is returned.
    /// With [A1,B1] and A expecting 3, A1 is dropped and B1 is rechecked from index 0.
    /// </summary>
    private int checkPacketIsComplete(RDPacket firstFrag, int pos)
    {
        int firstPos = pos;
        int fragId = firstFrag.GetFragHeader().GetId();
        int totFrags = firstFrag.GetFragHeader().GetTotFrags();

        pos++;

        int counter = 1;

        while (pos < fragBuffer.Count)
        {
            var nextPack = fragBuffer[pos];

            if (nextPack.GetFragHeader().GetId() == fragId)
            {
                counter++;

                if (counter == totFrags)
                {
                    reassemblePacket(firstPos, pos + 1);
                    return firstPos;
                }

                pos++;
            }
            else
            {
                log.Warn("Found different fragment ID! {0}", nextPack.GetFragHeader().GetId());

                if (counter == totFrags)
                {
                    reassemblePacket(firstPos, pos + 1);
                    return firstPos;
                }

                // Remove incomplete sequenced, something is wrong
                var subList = fragBuffer.GetRange(firstPos, pos - firstPos);

                if (log.IsDebugEnabled)
                    log.Debug("Removing broken fragment sequence, pos: {0}, count: {1}", firstPos, pos);

                // RDPacket does not override Equals, so Contains matches these same instances.
                fragBuffer.RemoveAll((item) => {
                    return subList.Contains(item);
                });

                return firstPos;
            }
        }

        return pos;
    }

    /// <summary>
    /// Copies the range before removing it from the buffer; endPos is exclusive.
    /// </summary>
    private void reassemblePacket(int startPos, int endPos)
    {
        var fragList = new List<RDPacket>(fragBuffer.GetRange(startPos, endPos - startPos));

        fragBuffer.RemoveRange(startPos, endPos - startPos);

        channel.DispatchPacket(rebuildPacket(fragList), fragList.Count);
    }

    /// <summary>
    /// Joins payloads in list order. Example: fragments of 1000, 1000 and 500 bytes give 2500
    /// bytes. The result has the reliable and ordered flags with no frag bit, plus the first
    /// fragment's seq id and endpoint. An empty list throws at fragList[0].
    /// </summary>
    internal static RDPacket rebuildPacket(List<RDPacket> fragList)
    {
        int totalSize = 0;

        foreach (var p in fragList)
        {
            totalSize += p.GetDataSize();
        }

        var bb = new ByteBuffer(totalSize);

        foreach (var p in fragList)
        {
            bb.Put(p.GetData());
        }

        var pRebuilt = new ReassembledRDPacket(new PacketHeader(true, true, false, false, false), fragList[0].GetSeqId(), bb.Array());

        pRebuilt.SetEndPoint(fragList[0].GetEndPoint());
        pRebuilt.SetFragCount(fragList.Count);

        return pRebuilt;
    }

    public List<RDPacket> generateFrags(RDPacket packet)
    {
        var fragList = new List<RDPacket>();

        int dataSize = packet.GetDataSize();

        if (dataSize <= cfg.mtu)
            throw new InvalidOperationException("Packet does not need to be fragmented, size < MTU (" + dataSize + ")");

        // Ceiling division: 2500 bytes at MTU 1000 gives 2 remainder 500, so 3 fragments. 3000
        // bytes gives 3 full fragments.
        int quantity = dataSize / cfg.mtu;
        int remain = dataSize % cfg.mtu;

        if (remain > 0) quantity++;

        if (quantity > cfg.maxFragments)
        {
            throw new RDPException("Packet exceeds the max amount of possible fragments: " + cfg.maxFragments + ", packet size: " + dataSize + ", MTU:" + cfg.mtu + "");
        }
        else
        {
            // Use the same fragId for all packets in the fragmented block.
            // this will also wrap id to 16 bit.
            var fragId = (ushort)Interlocked.Increment(ref fragIdGen);
            // Each Get advances the wrapped buffer, so fragments take consecutive slices.
            var seg = ByteBuffer.Wrap(packet.GetData());

            for (int i = 0; i < quantity; i++)
            {
                byte[] payload = null;

                // NOTE: last frag gets the remainder chunk, so it's a smaller data block
                if (i == (quantity - 1))
                {
                    if (remain > 0)
                        payload = new byte[remain];
                    else
                        payload = new byte[cfg.mtu];
                }
                else
                {
                    // All other frags have maximum MTU size
                    payload = new byte[cfg.mtu];
                }

                seg.Get(payload);

                // Header, frag bit MUST be on
                var header = new PacketHeader(true, true, false, true, false);

                // Frag Info
                var fh = new FragHeader(fragId, (short)quantity);

                // Use the most recent seqId for each packet so they can be properly ordered by the reliable queues
                int seq = (i == 0) ? packet.GetSeqId() : channel.NextOutSeq();

                var fpack = new RDPacket(header, fh, seq, payload);
                fpack.SetEndPoint(packet.GetEndPoint());
                fragList.Add(fpack);
            }

        }

        return fragList;
    }

    /// <summary>
    /// Reads the count without taking the lock.
    /// </summary>
    public int getFragBufferSize()
    {
        return fragBuffer.Count;
    }

    public List<string> getFragBufferDump()
    {
        lock (this)
        {
            var dump = new List<string>();

            foreach (var p in fragBuffer)
            {
                dump.Add(p.ToString());
            }
            return dump;
        }
    }
}
