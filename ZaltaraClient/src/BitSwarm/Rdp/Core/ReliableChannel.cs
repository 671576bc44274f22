/*
 * Delivers reliable, ordered packets: each outgoing packet gets a sequence id, is kept until its
 * ACK arrives and is resent by a background loop on timeout, and every incoming packet is ACKed
 * and released to the application in sequence-id order. Packets that arrive ahead of the next
 * expected id wait in packetBuffer; a second background loop dispatches or drops the lowest
 * buffered entry once it has waited too long, moving the expected id past a lost packet. Fragments
 * pass through fragManager for sending and reassembly. ACK timing feeds an RTT average, and
 * channelLock serializes incoming processing with the buffer cleaner.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zaltara.Client.BitSwarm.Rdp.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Core;

internal class ReliableChannel : BaseReliableChannel
{
    /// <summary>
    /// Milliseconds slept between retransmission scans.
    /// </summary>
    private static int RTX_LOOP_PAUSE = 50;
    /// <summary>
    /// Milliseconds slept between packet-buffer expiry checks.
    /// </summary>
    private static int BUFFER_CLEANER_LOOP_PAUSE = 16;
    /// <summary>
    /// Sent packets still waiting for an ACK, keyed by sequence id; the RTX loop reads it while
    /// sends and ACKs change it.
    /// </summary>
    private ConcurrentDictionary<int, UnAcked> unAckedById = new ConcurrentDictionary<int, UnAcked>();
    private readonly LinkedList<long> lastRTTValues;
    private readonly Mutex rttLock;


    /// <summary>
    /// Held by DataReceived and PacketBufferCleaner, so packetBuffer and lowestSeqId are never
    /// changed by both at once.
    /// </summary>
    private readonly Mutex channelLock;
    /// <summary>
    /// Next incoming sequence id expected; it starts at 0.
    /// </summary>
    protected int lowestSeqId;
    /// <summary>
    /// Incoming packets that arrived ahead of lowestSeqId, keyed by sequence id.
    /// </summary>
    protected ConcurrentDictionary<int, RDPacket> packetBuffer;
    protected FragManager fragManager;
    /// <summary>
    /// Volatile so both background loops see the change made by Destroy and exit.
    /// </summary>
    private volatile bool running = true;


    public ReliableChannel(ITransport transport) : base(transport)
    {
        packetBuffer = new ConcurrentDictionary<int, RDPacket>();

        lastRTTValues = new LinkedList<long>();
        rttLock = new Mutex();
        channelLock = new Mutex();


        // Both loops start at construction and run until Destroy.
        Task.Factory.StartNew(RtxLoop);
        Task.Factory.StartNew(PacketBufferCleaner);

        fragManager = new FragManager(this);
    }

    public override void Destroy()
    {
        running = false;
    }

    /// <summary>
    /// Mean of up to ten ACK round trips in milliseconds, e.g. 30 and 50 give 40; -1 when no ACK
    /// has been timed.
    /// </summary>
    public override long GetCurrentRTT()
    {
        try
        {
            rttLock.WaitOne();
            if (lastRTTValues.Count == 0)
            {
                return -1;
            }

            var sum = 0L;

            foreach (var rtt in lastRTTValues)
            {
                sum += rtt;
            }

            return sum / lastRTTValues.Count;
        }
        finally
        {
            rttLock.ReleaseMutex();
        }
    }

    public override void DataReceived(UDPData data)
    {
        try
        {
            channelLock.WaitOne();

            // Counts bytes for ACKs and pings too, while AddInPacket below counts only data
            // packets.
            transport.AddInBytes(data.Buff.Array().Length);

            var buff = data.Buff;

            // ACK Packet
            if (data.Header.IsAck())
            {
                var ackPacket = AckPacket.decode(buff);
                AckReceived(ackPacket);
                return;
            } // Ping Packet
            else if (data.Header.IsPing())
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Handle PING");
                }

                return;
            }

            transport.AddInPacket();

            // Read "fragId" field  if packet IS a fragment
            FragHeader fragHeader = null;
            if (data.Header.IsFrag())
            {
                fragHeader = FragHeader.Decode(buff);
            }

            // Read mandatory fields: seqId and payload
            var seqId = buff.GetInt32();
            // All bytes left after the headers and seqId form the payload.
            var payload = new byte[buff.Capacity() - buff.Position()];
            buff.Get(payload);

            // Put these together in a new packet object
            var packet = new RDPacket(data.Header, fragHeader, seqId, payload);
            packet.SetEndPoint(data.EndPoint);

            // Engage ACK
            SendAck(packet.GetSeqId(), packet.GetEndPoint());

            // Discard packet if the ID is lower than expected
            if (packet.GetSeqId() < lowestSeqId)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Discarding packet with ID: {0} -- lowest expected is: {1}", packet.GetSeqId(),
                        lowestSeqId);
                }

                return;
            }

            // Ids at or above lowestSeqId are processed; lower ones were delivered already.
            ProcessIncomingPacket(packet);
        }
        finally
        {
            channelLock.ReleaseMutex();
        }
    }

    /// <summary>
    /// An in-order packet releases it and every buffered packet after it up to the first gap; a
    /// later one is buffered. For example, with lowestSeqId 5 and ids 7 and 8 buffered, id 5 is
    /// dispatched and lowestSeqId becomes 6; when 6 arrives, 6, 7 and 8 are released and
    /// lowestSeqId ends at 9.
    /// </summary>
    private void ProcessIncomingPacket(RDPacket packet)
    {
        if (packet.GetSeqId() == lowestSeqId)
        {
            packetBuffer.TryAdd(packet.GetSeqId(), packet);

            var idList = new List<int>(packetBuffer.Keys);
            idList.Sort();


            var lastId = lowestSeqId - 1;

            foreach (var tmpId in idList)
            {
                // stop at the first gap in the sequence
                if (tmpId - lastId != 1)
                {
                    break;
                }

                packetBuffer.Remove(tmpId, out var p);

                if (p != null)
                {
                    if (p.GetHeader().IsFrag())
                    {
                        // Fragments are handed to fragManager for reassembly instead of being
                        // dispatched one by one.
                        fragManager.EnqueueFrag(p);
                    }
                    else
                    {
                        DispatchPacket(p);
                    }
                }
                else
                {
                    log.Warn("Unexpected: dispatch null packet? ID: {0}", tmpId);
                }

                lastId = tmpId;
                lowestSeqId += 1;
            }
        }
        else
        {
            // When the buffer already holds more than packetBufferSize entries, the error is
            // reported and this packet is dropped without buffering.
            if (packetBuffer.Count > transport.GetCfg().packetBufferSize)
            {
                var errMsg = "Packet buffer overflow (size: " + packetBuffer.Count + ")";

                if (log.IsDebugEnabled)
                {
                    log.Debug(errMsg);
                }

                transport.ReliableErrorHandler(errMsg);

                return;
            }

            packetBuffer.TryAdd(packet.GetSeqId(), packet);
            // The creation time lets PacketBufferCleaner tell how long the packet has waited.
            packet.SetCreationTime(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }
    }

    private void AckReceived(AckPacket packet)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var seqId = packet.GetSeqId();

        unAckedById.TryRemove(seqId, out var ua);

        if (ua == null)
        {
            // An ACK for an unknown id, such as a second ACK for a packet already removed, is
            // ignored.
            log.Debug("Received ACK for: {0} -- NotFound", seqId);
            return;
        }

        // The timestamp is reset on each retransmission, so the RTT is measured from the latest
        // send.
        var rtt = now - ua.GetTimeStamp();

        try
        {
            rttLock.WaitOne();

            if (lastRTTValues.Count >= RDPTransport.MAX_RTT_AVG_VALUES)
            {
                lastRTTValues.RemoveLast();
            }

            lastRTTValues.AddFirst(rtt);
        }
        finally
        {
            rttLock.ReleaseMutex();
        }
    }

    public override void SendData(RDPacket packet)
    {
        // engage!
        packet.SetSeqId(NextOutSeq());

        // The sequence id is set before splitting; payloads over mtu are sent as fragments, each
        // through SendSingle.
        if (packet.GetDataSize() > transport.GetCfg().mtu)
        {
            var packets = fragManager.generateFrags(packet);
            SendMulti(packets);
        }
        else
        {
            SendSingle(packet);
        }
    }

    private void SendSingle(RDPacket packet)
    {
        var bb = preparePacketForSending(packet);

        transport.AddOutPacket();
        transport.AddOutBytes(bb.Array().Length);

        // Tracked before being handed out, so an ACK that comes back quickly finds its entry.
        AddUnAcked(packet);
        transport.OutgoingDataHandler.Invoke(bb.Array(), packet.GetEndPoint(), TxpMode.RELIABLE_ORDERED);
    }

    private void SendMulti(List<RDPacket> packets)
    {
        foreach (var packet in packets)
        {
            SendSingle(packet);
        }
    }

    private void SendAck(int seqId, EndPoint dest)
    {
        var ack = new AckPacket(seqId);
        var ackPacket = new RDPacket(ack.GetHeader(), ack.Encode());

        ackPacket.SetEndPoint(dest);

        triggerSendEvent(ackPacket);
    }

    private void AddUnAcked(RDPacket packet)
    {
        // too many unacknowledged packets: report the error and don't track this one
        if (unAckedById.Count >= transport.GetCfg().unACKBufferSize)
        {
            var errMsg = "RTX packet overflow, (size: " + unAckedById.Count + ")";

            if (log.IsDebugEnabled)
            {
                log.Debug(errMsg);
            }

            transport.ReliableErrorHandler(errMsg);
            return;
        }

        var ua = new UnAcked(packet, transport.GetCfg().rtxBaseTimeout, transport.GetCfg().backOffMultiplier,
            transport.GetCfg().maxBackoffTime);

        unAckedById.TryAdd(packet.GetSeqId(), ua);
    }

    /// <summary>
    /// Each pass bumps the retry count of every expired packet; under maxRtxAttempts it restamps
    /// and resends it, otherwise it drops the packet and optionally reports an error. An exception
    /// is logged and the loop continues.
    /// </summary>
    public void RtxLoop()
    {
        while (running)
        {
            try
            {
                // go thru ALL unAcked packets
                foreach (var ua in unAckedById.Values)
                {
                    if (ua.IsExpired())
                    {
                        ua.RetryOneMoreTime();

                        if (ua.GetRtxCount() < transport.GetCfg().maxRtxAttempts)
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Resending packet #{0}", ua.GetPacket().GetSeqId());
                            }

                            ua.SetTimeStamp(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                            triggerSendEvent(ua.GetPacket());
                        }
                        else // failed all RTX attempts
                        {
                            unAckedById.TryRemove(ua.GetPacket().GetSeqId(), out var uap);

                            if (transport.GetCfg().triggerReliableErrors)
                            {
                                transport.ReliableErrorHandler("Packet has failed all RTX attempts");
                            }

                            if (log.IsDebugEnabled)
                            {
                                log.Debug(
                                    "Packet has failed all RTX attempts ({0}): {1}",
                                    transport.GetCfg().maxRtxAttempts,
                                    ua.GetPacket()
                                );
                            }
                        }
                    }
                }

                Thread.Sleep(RTX_LOOP_PAUSE);
            }
            catch (Exception e)
            {
                log.Exception(LogLevel.WARN, "Exception in RTX Loop", e);
            }
        }
    }

    /// <summary>
    /// Unblocks delivery when a packet stays lost: it looks only at the lowest buffered id and,
    /// once that entry has waited longer than packetBufferExpiryTime, dispatches or drops it and
    /// moves lowestSeqId past it.
    /// </summary>
    private void PacketBufferCleaner()
    {
        while (running)
        {
            try
            {
                channelLock.WaitOne();

                if (packetBuffer.Count > 0)
                {
                    // in case a packet gets lost and we're stuck ... wait and if so start it purging

                    var idList = new List<int>(packetBuffer.Keys);
                    idList.Sort();

                    var lowestSeqInUse = idList[0];
                    var firstPacket = packetBuffer[lowestSeqInUse];


                    if (firstPacket.GetHeader().IsFrag())
                    {
                        var fragId = firstPacket.GetFragHeader().GetId();
                        var totFrags = firstPacket.GetFragHeader().GetTotFrags();
                        var newestFragCreationTime = firstPacket.GetCreationTime();


                        var fragSet = new List<RDPacket>();
                        fragSet.Add(firstPacket);

                        // Collects the following buffered ids in sorted order while they are
                        // fragments with the same fragment id.
                        for (var j = 1; j < idList.Count; j++)
                        {
                            var nextSeqId = idList[j];
                            var nextPacket = packetBuffer[nextSeqId];

                            if (!nextPacket.GetHeader().IsFrag() || nextPacket.GetFragHeader().GetId() != fragId)
                            {
                                break;
                            }

                            fragSet.Add(nextPacket);

                            if (nextPacket.GetCreationTime() > newestFragCreationTime)
                            {
                                newestFragCreationTime = nextPacket.GetCreationTime();
                            }
                        }

                        // Check expiration of the newest fragment in the set
                        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                        // The set counts as expired only once its newest fragment is older than
                        // the limit, so a set that is still filling up is kept.
                        if (now - newestFragCreationTime > transport.GetCfg().packetBufferExpiryTime)
                        {
                            // remove from queue
                            RemoveFromPacketBuffer(fragSet);

                            if (fragSet.Count == totFrags)
                            {
                                // Rebuild and dispatch, this is in case of a missing frag that was
                                // never received
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(
                                        "Dispatching expired fragment from packet buffer. FragId: {0}",
                                        fragId
                                    );
                                }

                                var rebuiltPacket = FragManager.rebuildPacket(fragSet);
                                // Skips past the set, e.g. a 3-fragment set starting at id 12
                                // makes 15 the next expected id.
                                lowestSeqId = lowestSeqInUse + fragSet.Count;

                                DispatchPacket(rebuiltPacket, fragSet.Count);
                            }
                            else
                            {
                                // incomplete frag set, discarded
                                if (log.IsDebugEnabled)
                                {
                                    // lowestSeqId is left unchanged here, so only the buffered
                                    // fragments are discarded.
                                    log.Debug("Removing {0} incomplete frag(s) with id: {1}", fragSet.Count, fragId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Regular Packet Type
                        if (isExpired(firstPacket))
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Dispatching expired packet from buffer. Id: {0}", lowestSeqInUse);
                            }

                            packetBuffer.TryRemove(lowestSeqInUse, out var p);

                            // Any gap below this id is given up, e.g. a buffered id 9 with 7 and 8
                            // missing makes lowestSeqId 10.
                            lowestSeqId = lowestSeqInUse + 1;

                            DispatchPacket(firstPacket);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Exception(LogLevel.WARN, "Unexpected error", e);
            }

            channelLock.ReleaseMutex();

            Thread.Sleep(BUFFER_CLEANER_LOOP_PAUSE);
        }
    }

    public override int GetPacketBufferSize()
    {
        return packetBuffer.Count;
    }

    public override int GetFragBufferSize()
    {
        return fragManager.getFragBufferSize();
    }

    public override List<int> GetUnAckedIds()
    {
        return new List<int>(unAckedById.Keys);
    }

    public override List<string> GetBufferDump()
    {
        return packetBuffer.Values.Select(p => p.ToString()).ToList();
    }

    public override List<string> GetUnAckedDump()
    {
        return unAckedById.Values.Select(p => p.ToString()).ToList();
    }

    public override List<string> GetFragBufferDump()
    {
        return fragManager.getFragBufferDump();
    }

    private void RemoveFromPacketBuffer(List<RDPacket> packets)
    {
        foreach (var p in packets)
        {
            packetBuffer.TryRemove(p.GetSeqId(), out var _);
        }
    }
}
