/*
 * Implements a reliable, ordered channel over an unreliable transport: each received data packet
 * is acknowledged individually, then dispatched at once when it carries the next expected sequence
 * id, or held in a buffer keyed by sequence id until the gap closes. DataReceived is the entry
 * point for inbound traffic. Under channelLock it processes the datagram, runs processRTX at most
 * once per MIN_RTX_PAUSE ms, and then lets packetBufferCleaner force out buffered packets that
 * have waited too long, skipping missing ids. Outgoing packets get a fresh sequence id, are
 * fragmented above the MTU, and are tracked in unAckedById until an ACK arrives. Each ACK's round
 * trip feeds a bounded sample list that GetCurrentRTT averages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zaltara.Client.BitSwarm.Rdp.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    
    /// <summary>
    /// Within this class, receive-side state (lowestSeqId, packetBuffer) is changed inside
    /// DataReceived while channelLock is held; SendData runs without that lock and relies on the
    /// concurrent dictionary for unAckedById.
    /// </summary>
    internal class ReliableChannelV2 : BaseReliableChannel
    {
        /// <summary>
        /// Minimum number of milliseconds between two processRTX passes; within this class RTX is
        /// run only from DataReceived, so resends happen only when some inbound datagram arrives.
        /// </summary>
        private static readonly int MIN_RTX_PAUSE = 20;	// Don't process RTX too often
			
        /// <summary>
        /// Sent packets awaiting an ACK, keyed by sequence id; entries leave when their ACK arrives
        /// (ackReceived) or when processRTX gives up after maxRtxAttempts.
        /// </summary>
        private ConcurrentDictionary<int, UnAcked> unAckedById;
        /// <summary>
        /// Received out-of-order packets keyed by sequence id, waiting for the gap below them to
        /// fill or for packetBufferCleaner to expire them.
        /// </summary>
        protected ConcurrentDictionary<int, RDPacket> packetBuffer;
		
        /// <summary>
        /// Recent RTT samples in ms, newest first, capped at RDPTransport.MAX_RTT_AVG_VALUES; read
        /// and written only while rttLock is held.
        /// </summary>
        private readonly LinkedList<long> lastRTTValues = new LinkedList<long>();
        private readonly Mutex rttLock = new Mutex();
        /// <summary>
        /// Serialises DataReceived so the buffer walk, the cleaner and lowestSeqId updates of two
        /// datagrams never interleave.
        /// </summary>
        private readonly Mutex channelLock = new Mutex();
		
        protected FragManager fragManager;
        /// <summary>
        /// Next sequence id expected from the peer; data packets with a lower id are dropped on
        /// arrival (but still acknowledged).
        /// </summary>
        protected int lowestSeqId;
        /// <summary>
        /// Unix ms of the last processRTX pass, compared against MIN_RTX_PAUSE.
        /// </summary>
        private long lastRtxTime	= 0;
		
        public ReliableChannelV2(ITransport transport) : base(transport)
        {
            // This channel times each ACK (see ackReceived), so it is flagged as an RTT provider.
            isRTTProvider = true;
            unAckedById = new ConcurrentDictionary<int, UnAcked>();
            packetBuffer = new ConcurrentDictionary<int, RDPacket>();
				
            fragManager = new FragManager(this);
        }


        // --------------------------------------
        // Interface implementation

        public override void Destroy()
        {
        }

        /// <summary>
        /// Returns the integer mean of the stored samples, or -1 when no ACK has been timed yet;
        /// e.g. samples 40, 50 and 65 give 155 / 3 = 51, since integer division truncates.
        /// </summary>
        public override long GetCurrentRTT()
        {
            try
            {
                rttLock.WaitOne();
					
                if (lastRTTValues.Count == 0)
                    return -1L;
					
                long sum = 0;

                foreach (long rtt in lastRTTValues)
                    sum += rtt;
					
                return sum / lastRTTValues.Count;
            }
            finally
            {
                rttLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Order matters: the datagram is processed first so an ACK it carries removes its entry
        /// from unAckedById before processRTX decides what to resend, and the cleaner runs last so
        /// it sees the buffer including the packet just stored.
        /// </summary>
        public override void DataReceived(UDPData data)
        {
            try
            {
                channelLock.WaitOne();
                // Taken before processing; lastRtxTime is set to this value, not to the time the
                // RTX pass finishes.
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                processIncomingPacket(data);
					
                // Process retransmissions every few ms
                if (now - lastRtxTime > MIN_RTX_PAUSE)
                {
                    // Runs only when strictly more than 20 ms have passed: with lastRtxTime 1000,
                    // a datagram at 1020 skips RTX and one at 1021 runs it.
                    processRTX();
                    lastRtxTime = now;
                }
					
                // Runs on every datagram, ACKs and PINGs included, so expired buffered packets can
                // be released even when no new data packet arrives.
                packetBufferCleaner ();
            }
            finally
            {
                channelLock.ReleaseMutex();
            }
        }


        // --------------------------------------
        // Implementation

        private void processIncomingPacket(UDPData data)
        {
            // The ACK and data branches decode from the buffer's current position, so the fragment
            // header must be read before the sequence id.
            ByteBuffer payload = data.Buff;
            // The whole backing array of the buffer is counted as inbound bytes, for every kind of
            // datagram.
            transport.AddInBytes(payload.Array().Length);
				
            // ----------------------------------------------
            // This is an ACK packet. Process it and skip!
				
            if (data.Header.IsAck())
            {
                // ACK datagrams take no part in ordering; they only clear the matching unAcked
                // entry and record an RTT sample.
                AckPacket ackPack = AckPacket.decode(payload);
                ackReceived(ackPack);
            }

            // ------------------------------------------
            // This is a PING packet
				
            else if (data.Header.IsPing())
            {
                // PINGs are neither acknowledged nor counted as packets, only as bytes above.
                if (log.IsDebugEnabled)
                    log.Debug("Handle PING");
            }

            // ------------------------------------------
            // This is a RDP data packet

            else
            {
                // Only data packets count toward the inbound packet total.
                transport.AddInPacket();
					
                // Process the Fragment Header, if present
                FragHeader fragHeader = null;
					
                // When the frag flag is set, the fragment header precedes the sequence id in the
                // payload.
                if (data.Header.IsFrag())
                    fragHeader = FragHeader.Decode(payload);
					
                // Build a RDP packet
                int seqId		= payload.GetInt32();
                // Everything after the sequence id, up to the buffer capacity, becomes the packet
                // body.
                byte[] b		= new byte[payload.Capacity() - payload.Position()];
					
                payload.Get(b);

                RDPacket packet = new RDPacket(data.Header, fragHeader, seqId, b);
                // The source endpoint is kept so the ACK goes back to the sender.
                packet.SetEndPoint(data.EndPoint);
					
                // Reject previously processed packet
                if (packet.GetSeqId() < lowestSeqId)
                {
                    if (log.IsDebugEnabled)
                        log.Debug("Discarding packet with ID: {0} -- lowest expected is: {1}", packet.GetSeqId(), lowestSeqId);

                    // We must always send a confirmation packet (the previous one may have gotten lost)
                    SendAck(packet.GetSeqId(), packet.GetEndPoint());

                    // Stale ids never reach the buffer, so a packet resent after a lost ACK is
                    // acknowledged again but cannot be dispatched twice.
                    return;
                }
					
                // Send ACK
                SendAck(packet.GetSeqId(), packet.GetEndPoint());

                // Process packet
                processIncomingPacket(packet);
            }
        }

        /// <summary>
        /// The in-order packet is added to packetBuffer first so one loop drains it together with
        /// any consecutive successors already waiting; e.g. with lowestSeqId 5 and 6, 7 and 9
        /// buffered, the arrival of 5 dispatches 5, 6 and 7, leaves 9 buffered and sets lowestSeqId
        /// to 8.
        /// </summary>
        private void processIncomingPacket(RDPacket packet)
        {
            // This is the next packet we are waiting for, we can try to buffer-dispatch!
            if (packet.GetSeqId() == lowestSeqId)
            {
                packetBuffer.TryAdd(packet.GetSeqId(), packet);
					
                // Sort buffered packets
                List<int> buffKeys = new List<int>(packetBuffer.Keys);
                // Sorted because dictionary key order is unspecified and the walk must go in
                // ascending id order.
                buffKeys.Sort();
					
                // Walk sequence and collect valid packets
                int lastSeqId = lowestSeqId - 1;

                // lastSeqId starts one below lowestSeqId, so the first key must equal lowestSeqId;
                // the loop stops at the first gap.
                foreach (int seqId in buffKeys)
                {
                    if (seqId - lastSeqId != 1)
                        break;
						
                    RDPacket p;
                    // Unqueue packet
                    packetBuffer.Remove(seqId, out p);

                    if (p != null)
                    {
                        // Dispatch frags to FragManager
                        if (p.GetHeader().IsFrag())
                        {
                            // Fragments are put in order here but handed to FragManager for
                            // reassembly instead of being dispatched one by one.
                            fragManager.EnqueueFrag(p);
                        }

                        // Dispatch sequential packets
                        else
                        {
                            DispatchPacket(p);
                        }
                    }
                    else log.Warn("Unexpected: dispatch null packet? ID: {0}", seqId);
						
                    // lowestSeqId advances in step with lastSeqId, so after the loop it names the
                    // first missing id.
                    lastSeqId = seqId;
                    lowestSeqId++;
                }
            }
				
            // This packet is not the one we are waiting for, we just buffer it...
            else
            {
                // Check buffer overflow. Buffer shouldn't even get close this size...
                if (packetBuffer.Count > transport.GetCfg().packetBufferSize)
                {
                    // The count is checked before adding, so the buffer may hold packetBufferSize
                    // + 1 entries; past that the packet is not stored and the transport's reliable
                    // error handler is notified.
                    string description = "Packet buffer overflow (size: " + packetBuffer.Count + ")";
                    if (log.IsDebugEnabled)
                        log.Debug(description);

                    transport.ReliableErrorHandler("Packet buffer overflow (size: " + packetBuffer.Count + ")");
                    return;
                }
					
                // Queue packet and sort buffered packets
                packetBuffer.TryAdd(packet.GetSeqId(), packet);
                // Only buffered out-of-order packets get a creation time; packetBufferCleaner
                // measures their wait from it.
                packet.SetCreationTime(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
        }

        //**************************
        // ACK
        //**************************

        private void ackReceived(AckPacket packet)
        {
            // RTT runs from the entry's stored timestamp to now; processRTX resets that timestamp
            // on each resend, so the ACK for a resent packet is timed from its last resend.
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            int seqId = packet.GetSeqId();

            UnAcked item;
            // TryRemove both finds and drops the entry, so a second ACK for the same id finds
            // nothing and adds no sample.
            unAckedById.TryRemove(seqId, out item);

            if (item == null)
            {
                if (log.IsDebugEnabled)
                    log.Debug("Received ACK for: {0} -- NotFound", seqId);
            }
            else
            {
                long pingTime = now - item.GetTimeStamp();

                try
                {
                    rttLock.WaitOne();

                    // Keeps at most MAX_RTT_AVG_VALUES samples by dropping the oldest one, at the
                    // tail, before the newest is added at the front.
                    if (lastRTTValues.Count >= RDPTransport.MAX_RTT_AVG_VALUES)
                    {
                        lastRTTValues.RemoveLast();
                    }

                    lastRTTValues.AddFirst(pingTime);
                }
                finally
                {
                    rttLock.ReleaseMutex();
                }
            }

        }


        // --------------------------------------
        // Outgoing packet

        public override void SendData(RDPacket packet)
        {
            // A new outbound sequence id is taken before the size check, including for packets
            // that will then be fragmented.
            packet.SetSeqId(NextOutSeq());

            // Frag it!
            if (packet.GetDataSize() > transport.GetCfg().mtu)
            {
                // Payloads larger than the configured MTU are split, and each fragment is then
                // sent and tracked like a single packet.
                List<RDPacket> fragList = fragManager.generateFrags(packet);
                SendMulti (fragList);
            }

            // Default
            else
            {
                SendSingle (packet);
            }
        }

        private void SendSingle(RDPacket packet)
        {
            ByteBuffer bb = preparePacketForSending(packet);

            transport.AddOutPacket();
            transport.AddOutBytes(bb.Array().Length);

            // Registered before being handed to the transport, so an ACK that arrives immediately
            // still finds its entry.
            AddUnAcked(packet);

            transport.OutgoingDataHandler(bb.Array(), packet.GetEndPoint(), TxpMode.RELIABLE_ORDERED);
        }

        private void SendMulti(List<RDPacket> packets)
        {
            foreach (RDPacket packet in packets)
            {
                SendSingle(packet);
            }
        }


        // --------------------------------------
        // Ack

        private void SendAck(int seqId, EndPoint dest)
        {
            // ACKs bypass SendSingle, so they take no outbound sequence id and are never added to
            // unAckedById for resending.
            AckPacket ack = new AckPacket(seqId);
            RDPacket pkt = new RDPacket(ack.GetHeader(), ack.Encode());

            pkt.SetEndPoint(dest);

            triggerSendEvent(pkt);
        }


        // --------------------------------------
        // UnAcked

        private void AddUnAcked(RDPacket packet)
        {
            // Overflow -- A lot of packets are marked as unAcked!
            if (unAckedById.Count >= transport.GetCfg().unACKBufferSize)
            {

                // When unAckedById already holds unACKBufferSize entries, the packet is not
                // tracked for resending and the error handler is told; SendSingle still transmits
                // it once.
                string description = "RTX packet overflow (size: " + unAckedById.Count + ")";
                if (log.IsDebugEnabled) log.Debug(description);

                transport.ReliableErrorHandler(description);

                return;
            }

            // Each entry gets the configured base timeout, backoff multiplier and maximum backoff
            // time; UnAcked decides how its wait grows.
            unAckedById.TryAdd(packet.GetSeqId(), new UnAcked(packet, transport.GetCfg().rtxBaseTimeout,
                                                              transport.GetCfg().backOffMultiplier, transport.GetCfg().maxBackoffTime));
        }

        /// <summary>
        /// Each expired entry has its retry count raised; while the count stays below
        /// maxRtxAttempts the packet is resent with a fresh timestamp, and the attempt that brings
        /// it to maxRtxAttempts removes the entry instead.
        /// </summary>
        public void processRTX()
        {
            try
            {
                // ---------------------
                // RTX timeout?

                foreach (UnAcked un in unAckedById.Values)
                {
                    // Removing entries inside this loop is allowed because ConcurrentDictionary
                    // enumeration does not throw on concurrent modification.
                    if (un.IsExpired())
                    {
                        un.RetryOneMoreTime();

                        if (un.GetRtxCount() < transport.GetCfg().maxRtxAttempts)
                        {
                            if (log.IsDebugEnabled)
                                log.Debug("Resending packet #{0}", un.GetPacket().GetSeqId());

                            un.SetTimeStamp(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                            // Resends go through triggerSendEvent with the stored packet,
                            // bypassing SendSingle and its counters.
                            triggerSendEvent(un.GetPacket());
                        }
                        else
                        {
                            UnAcked item;
                            unAckedById.TryRemove(un.GetPacket().GetSeqId(), out item);

                            // The error handler is called only when triggerReliableErrors is on;
                            // otherwise the dropped entry is only logged at debug level.
                            if (transport.GetCfg().triggerReliableErrors)
                                transport.ReliableErrorHandler( "Packet has failed all RTX attempts" );

                            if (log.IsDebugEnabled)
                                log.Debug("Packet has failed all RTX attempts ({0}): {1}", transport.GetCfg().maxRtxAttempts, un.GetPacket());
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                // An exception ends the current pass; any remaining entries wait for the next
                // pass.
                log.Exception(LogLevel.WARN, "Exception in RTX Loop", e);
            }
        }


        // --------------------------------------
        // Packet buffer
        private void packetBufferCleaner()
        {
            // Only the lowest buffered id is examined, and lowestSeqId is moved past the gap only
            // once that packet has waited too long. A fragment run starting at that id is
            // gathered; once its newest fragment is older than packetBufferExpiryTime, it is
            // rebuilt and dispatched if all totFrags are present, or otherwise removed. An expired
            // plain packet is dispatched together with any consecutive non-fragment packets after
            // it.
            if (packetBuffer.Count > 0)
            {
                // Sort buffered packets
                List<int> buffKeys = new List<int>(packetBuffer.Keys);
                buffKeys.Sort();

                int curIndex = 0;
                int nextSeqId = buffKeys[curIndex];
                RDPacket packet = packetBuffer[nextSeqId];
					
                // ---------------------------
                // Incomplete frag packets?
                if (packet.GetHeader().IsFrag())
                {
                    int fragId = packet.GetFragHeader().GetId();
                    int totFrags = packet.GetFragHeader().GetTotFrags();
                    long creationTime = packet.GetCreationTime();
						
                    List<RDPacket> fragCluster = new List<RDPacket>();
                    fragCluster.Add(packet);
						
                    // Find other frags of the cluster
                    for (int i = 1; i < buffKeys.Count; i++)
                    {
                        // Gathering stops at the first buffered packet that is not a fragment or
                        // carries another fragment id; the keys need not be consecutive.
                        int curKey = buffKeys[i];
                        RDPacket curPack = packetBuffer[curKey];

                        // Frag cluster failed
                        if (!curPack.GetHeader().IsFrag() || curPack.GetFragHeader().GetId() != fragId)
                            break;

                        fragCluster.Add(curPack);
						
                        // The cluster's age comes from its newest fragment, so each new fragment
                        // arrival pushes expiry back.
                        if (curPack.GetCreationTime() > creationTime)
                            creationTime = curPack.GetCreationTime();
                    }
						
                    // Expiry check
                    if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - creationTime > transport.GetCfg().packetBufferExpiryTime)
                    {
                        // The cluster leaves the buffer whether or not it can be rebuilt.
                        RemoveFromPacketBuffer(fragCluster);
						
                        // We can try to rebuild the fragment and dispatch normally
                        if (fragCluster.Count == totFrags)
                        {
                            if (log.IsDebugEnabled) log.Debug ("Dispatching expired fragment from packet buffer. FragId: {0}", fragId);

                            RDPacket rebuiltPack = FragManager.rebuildPacket(fragCluster);
							
                            // Update lowestSeqId to skip the missing ones
                            lowestSeqId = nextSeqId + fragCluster.Count;
							
                            // lowestSeqId jumps past the cluster: e.g. fragments at ids 12, 13 and
                            // 14 while lowestSeqId is 10 set it to 15, giving up on 10 and 11.
                            DispatchPacket(rebuiltPack, fragCluster.Count);
                        }

                        // Unable to rebuild the packet -- DISCARD FRAGMENTS!
                        else
                        {
                            if (log.IsDebugEnabled) log.Debug ("Removing {0} incomplete frag(s) with id: {1}", fragCluster.Count, fragId);
                        }
                    }
                }
					
                // --------------------
                // Default expiry
                else if (isExpired(packet))
                {
                    // Expiry check
                    if (log.IsDebugEnabled) log.Debug ("Dispatching expired packet from buffer. Id: {0}", nextSeqId);
						
                    packetBuffer.TryRemove(nextSeqId, out RDPacket item);
					
                    // Update lowestSeqId to skip the missing one(s)
                    lowestSeqId = nextSeqId +1;
                    // lowestSeqId moves to one past the expired packet: e.g. with lowestSeqId 10
                    // and expired packet 12, it becomes 13 and 10 and 11 are skipped.
                    DispatchPacket(packet);
						
                    // Dispatch contiguous items
                    while (++curIndex < buffKeys.Count)
                    {
                        // Follow-on dispatch stops at the first gap or fragment, leaving the rest
                        // for a later pass; e.g. with 13 and 14 buffered next, both go out and
                        // lowestSeqId becomes 15.
                        nextSeqId = buffKeys[curIndex];
                        packet = packetBuffer[nextSeqId];
	
                        // Frag or sequence is broken
                        if (nextSeqId != lowestSeqId || packet.GetHeader().IsFrag())
                            break;
							
                        lowestSeqId++;
                        packetBuffer.TryRemove(nextSeqId, out item);
                        DispatchPacket(packet);
                    }
                }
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
            // Copies the keys into a new list, so callers can iterate while the channel keeps
            // changing.
            return new List<int>(unAckedById.Keys);
        }


        // --------------------------------------
        // Monitor interface

        public override List<string> GetBufferDump()
        {
            // Builds a list of strings for monitoring from the buffered packets at the time of the
            // call.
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

        /// <summary>
        /// Ids no longer present are ignored by TryRemove.
        /// </summary>
        private void RemoveFromPacketBuffer(List<RDPacket> packets)
        {
            foreach (RDPacket packet in packets) {
                packetBuffer.TryRemove(packet.GetSeqId(), out RDPacket existing);
            }
        }
    }
}
