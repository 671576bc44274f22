/*
 * Provides a reliable, ordered channel in which the receiver reports gaps with NACK packets built
 * from a sequence history, instead of acknowledging each packet. Inbound data ids update
 * nackHistory; data below lowestSeqId is dropped, and the rest is either drained in order with
 * buffered successors or buffered, with a NACK sent for each out-of-order arrival. Outbound
 * packets get a sequence id, are fragmented above the MTU, and are kept in a cache of the newest
 * NACK_MAX_CACHE_SIZE packets. A received NACK resends from this cache each id whose history bit
 * is clear. Nothing here resends on a timer; packetBufferCleaner, run after every datagram under
 * channelLock, releases expired buffered packets and can report packet loss.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zaltara.Client.BitSwarm.Rdp.Data;
using Zaltara.Client.Util;
using Zaltara.Client.Logging;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
	class ReliableChannelV3 : BaseReliableChannel
	{
		/// <summary>
		/// Maximum number of sent packets kept for resending; older ones fall off the tail, so a
		/// NACK for them cannot be served.
		/// </summary>
		private static readonly int NACK_MAX_CACHE_SIZE = 34;
		/// <summary>
		/// Number of history bits read from a received NACK, each standing for one sequence id
		/// below the NACK's id.
		/// </summary>
		private static readonly int NACK_HISTORY_LEN = 32;

		/// <summary>
		/// Next expected inbound id; data packets below it are discarded on arrival without any
		/// reply.
		/// </summary>
		private int lowestSeqId;

		private readonly Mutex channelLock;
		private readonly NAck32History nackHistory;
		/// <summary>
		/// Sent packets, newest first, used only to answer NACKs; every access is made under lock
		/// (nackPacketCache).
		/// </summary>
		private readonly LinkedList<UnAcked> nackPacketCache;
		/// <summary>
		/// Received out-of-order packets keyed by sequence id, waiting for the gap to fill or for
		/// packetBufferCleaner to expire them.
		/// </summary>
		private readonly ConcurrentDictionary<int, RDPacket> packetBuffer;


        private readonly FragManager fragManager;


		internal ReliableChannelV3(ITransport transport) : base(transport)
		{
			nackPacketCache = new LinkedList<UnAcked>();
			packetBuffer    = new ConcurrentDictionary<int, RDPacket>();

			fragManager     = new FragManager(this);
			channelLock     = new Mutex();
			nackHistory     = new NAck32History();
		}


		// --------------------------------------
		// Interface implementation

		public override long GetCurrentRTT()
		{
			// no rtt in this channel
			return -1;
		}

		public override void Destroy()
		{
		}

		/// <summary>
		/// Only the receive step and the buffer cleaner run here; resends are driven by incoming
		/// NACKs, not by a timer.
		/// </summary>
		public override void DataReceived(UDPData data)
		{
			try
			{
				channelLock.WaitOne();
				processIncomingData(data);

				packetBufferCleaner();
			}
			finally
			{
				channelLock.ReleaseMutex();
			}
		}


		// --------------------------------------
		// Implementation

		private void processIncomingData(UDPData data)
		{
			// The payload position advances as the fragment header and sequence id are read, so
			// the order of these reads matters.
			ByteBuffer payload = data.Buff;
			transport.AddInBytes(payload.Array().Length);

			// ----------------------------------------------
			// This is an ACK packet. Process it and skip!
			if (data.Header.IsAck())
			{
				// Datagrams with the ACK flag are decoded as a NACK: a sequence id plus a history
				// bitmask.
				NAck32Packet ackPack = NAck32Packet.decode(payload);
				nackReceived( ackPack );
			}

			// ------------------------------------------
			// This is a PING packet
			else if (data.Header.IsPing())
			{
				if (log.IsDebugEnabled)
					log.Debug("Handle PING");
			}

			// ------------------------------------------
			// This is a RDP data packet
			else
			{
				transport.AddInPacket();

				// Process the Fragment Header, if present
				FragHeader fragHeader = null;

				if (data.Header.IsFrag())
					fragHeader = FragHeader.Decode(payload);

				// Build a RDP packet
				int seqId = payload.GetInt32();
				
				// History is updated with every data packet id before the stale check, so ids
				// already processed still reach it.
				nackHistory.Update(seqId);
				
				byte[] b = new byte[payload.Capacity() - payload.Position()];
				payload.Get(b);

				RDPacket packet = new RDPacket(data.Header, fragHeader, seqId, b);
				packet.SetEndPoint(data.EndPoint);

				// Reject previously processed packet
				if (packet.GetSeqId() < lowestSeqId)
				{
					if (log.IsDebugEnabled)
						log.Debug("Discarding packet with ID: " + packet.GetSeqId() + " -- lowest expected is: " + lowestSeqId);

					// No reply is sent for a stale packet; the sender learns about gaps only
					// through NACKs.
					return;
				}

				// Process packet
				processIncomingPacket(packet);
			}
		}

		/// <summary>
		/// In-order arrivals drain the buffer: e.g. with lowestSeqId 4 and 5 and 6 buffered, the
		/// arrival of 4 dispatches 4, 5 and 6 and sets lowestSeqId to 7.
		/// </summary>
		private void processIncomingPacket (RDPacket packet)
		{
			int seqId = packet.GetSeqId ();

			// This is the next packet we are waiting for, we can try to buffer-dispatch!
			if (seqId == lowestSeqId)
			{
				packetBuffer.TryAdd(seqId, packet);

				// Sort buffered packets
				List<int> buffKeys = new List<int> (packetBuffer.Keys);
				buffKeys.Sort ();

				// Walk sequence and collect valid packets
				int lastSeqId = lowestSeqId -1;

				// lastSeqId starts one below lowestSeqId, so the walk begins at the expected id
				// and stops at the first gap.
				foreach (int seq in buffKeys)
				{
					// Out of sequence. We need to wait to dispatch this packets...
					if ((seq - lastSeqId) != 1)
						break;

					RDPacket p;
					// Unqueue packet
					packetBuffer.Remove(seq, out p);

					if (p != null)
					{
						// Dispatch fragments to FragManager
						if (p.GetHeader ().IsFrag ())
						{
							// Fragments are put in order here and handed to FragManager for
							// reassembly.
							fragManager.EnqueueFrag (p);
						}

						// Dispatch non-frag packets
						else
						{
							DispatchPacket (p);
						}
					}
					else log.Warn("Unexpected: dispatch null packet? ID: {0}", seq);
						
					lastSeqId = seq;
					lowestSeqId++;
				}
			}
            // This packet is not the one we are waiting for, we just buffer it...
            else
            {
                // Checked before adding, so the buffer may hold packetBufferSize + 1 entries;
                // beyond that the packet is dropped, the error handler is called and no NACK goes
                // out.
                if (packetBuffer.Count > transport.GetCfg().packetBufferSize)
                {
                    string description = "Packet buffer overflow (size: " + packetBuffer.Count + ")";
                    if (log.IsDebugEnabled)
                        log.Debug(description);

                    transport.ReliableErrorHandler(description);
                    return;
                }

                // Queue packet and sort buffered packets
                packetBuffer.TryAdd(packet.GetSeqId(), packet);
                // packetBufferCleaner judges expiry from this stamp.
                packet.SetCreationTime(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

                // We need to send NACK (but not if we are in order)
                if (seqId > lowestSeqId)
                {
                    // Every out-of-order arrival sends a NACK, so a burst of packets after one
                    // loss produces one NACK per packet.
                    sendNAck(packet.GetEndPoint());
                }
            }
			
		}


		//**************************
		// NACK
		//**************************
		private void sendNAck(EndPoint dest)
		{
			// Build NAck packet -----------------
			NAck32Packet packet = new NAck32Packet(nackHistory);
			// The current nackHistory is encoded into the packet, which goes out through
			// triggerSendEvent and is never cached for resending.
			RDPacket pkt = new RDPacket(packet.getHeader(), packet.encode());

			pkt.SetEndPoint(dest);
			triggerSendEvent(pkt);
		}

		/// <summary>
		/// Bit i of the history stands for id seqId - (32 - i); set bits are skipped and clear bits
		/// trigger rtxPacket. E.g. for seqId 100, bit 31 is id 99 and bit 0 is id 68, so a clear
		/// bit 30 resends id 98.
		/// </summary>
		private void nackReceived(NAck32Packet packet)
		{
			int seqId = packet.getSeqId();
			int history = packet.getHistory();

			for (int i = NACK_HISTORY_LEN-1; i >= 0; i--)
			{
				// >>> is an unsigned shift, so reading bit 31 involves no sign extension.
				if (((history >>> i) & 1) == 1)
					continue;

				int lostSeqId = seqId - (NACK_HISTORY_LEN - i);

				// Ids that would fall below 0 near the start of the sequence are skipped.
				if (lostSeqId < 0)
					continue;

				rtxPacket(lostSeqId);
			}
		}
		/// <summary>
		/// A cached packet is resent at once while its retry count is 0, and afterwards only once
		/// its UnAcked timeout has expired, so repeated NACKs for the same id do not resend it on
		/// every arrival.
		/// </summary>
		private void rtxPacket(int seqId)
		{
			try
			{
				// Ids no longer cached, whether evicted or given up, are ignored.
				UnAcked item = findNackCachedPacket(seqId);
                if (item == null)
                    return;

                if (item != null && (item.GetRtxCount() == 0 || item.IsExpired()))
                {
                    item.RetryOneMoreTime();

                    // Once the count reaches maxRtxAttempts the packet leaves the cache without
                    // being resent; no error handler is called here.
                    if (item.GetRtxCount() < transport.GetCfg().maxRtxAttempts)
                    {
                        if (log.IsDebugEnabled)
                            log.Debug("Resending packet #" + seqId);

                        item.SetTimeStamp(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                        // Resends go through triggerSendEvent with the stored packet, bypassing
                        // SendSingle and its counters.
                        triggerSendEvent(item.GetPacket());
                    }
                    else
                    {
                        removeNackPacket(seqId);
                        if (log.IsDebugEnabled)
                            log.Debug("Packet has failed all RTX attempts(" + transport.GetCfg().maxRtxAttempts + "): " + item.GetPacket());
                    }
                }
			}
			catch (Exception e)
			{
				log.Warn ("Unexpected error during packet rtx, id: " + seqId, e);
			}
		}

		/// <summary>
		/// Linear scan over at most NACK_MAX_CACHE_SIZE entries, under the same lock used by every
		/// cache accessor.
		/// </summary>
		private UnAcked findNackCachedPacket(int seqId)
		{
			lock (nackPacketCache)
			{
				foreach (UnAcked item in nackPacketCache)
				{
					if (item.GetPacket().GetSeqId() == seqId)
						return item;
				}

				return null;
			}
		}

		private void removeNackPacket(int seqId)
		{
			lock (nackPacketCache)
			{
				foreach (UnAcked item in nackPacketCache)
				{
					if (item.GetPacket().GetSeqId() == seqId)
					{
                        // Returns right after removing, so the enumerator is never advanced over
                        // the modified list, which would throw.
                        nackPacketCache.Remove(item);
						return;
					}
				}
			}
		}


		// --------------------------------------
		// Packet buffer
		private void packetBufferCleaner()
		{
			// Only the lowest buffered id is examined; when it has expired, the fragment run or
			// the consecutive packets starting there are released and lowestSeqId jumps past the
			// gap. With triggerReliableErrors on, a gap found at that point is reported as packet
			// loss and the method returns before dispatching.
			if (packetBuffer.Count > 0)
			{
				// Sort buffered packets
				List<int> buffKeys = new List<int> (packetBuffer.Keys);
				buffKeys.Sort ();

				int curIndex	= 0;
				int nextSeqId	= buffKeys [curIndex];
				RDPacket packet	= packetBuffer [nextSeqId];


				// ---------------------------
				// Incomplete frag packets?

				if (packet.GetHeader ().IsFrag ())
				{
					int fragId = packet.GetFragHeader ().GetId ();
					int totFrags = packet.GetFragHeader ().GetTotFrags ();
					long creationTime = packet.GetCreationTime ();

					List<RDPacket> fragCluster = new List<RDPacket> ();
					fragCluster.Add (packet);

					// Find other frags of the cluster
					for (int i =1; i < buffKeys.Count; i++)
					{
						int curKey		= buffKeys [i];
						RDPacket curPack	= packetBuffer [curKey];

						// Frag cluster failed
						if (!curPack.GetHeader ().IsFrag () || curPack.GetFragHeader ().GetId () != fragId)
							break;

						fragCluster.Add (curPack);

						// The cluster's age comes from its newest fragment, so each new fragment
						// arrival pushes expiry back.
						if (curPack.GetCreationTime () > creationTime)
							creationTime = curPack.GetCreationTime ();
					}

					// Expiry check
					if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - creationTime > transport.GetCfg().packetBufferExpiryTime)
					{
						// The cluster leaves the buffer before the completeness and loss checks.
						RemoveFromPacketBuffer(fragCluster);

						// We can try to rebuild the fragment and dispatch normally
						if (fragCluster.Count == totFrags)
						{
							if (log.IsDebugEnabled) log.Debug ("Dispatching expired fragment from packet buffer. FragId: {0}", fragId);

							// Check if we are are losing packets
							if (transport.GetCfg ().triggerReliableErrors && DetectAndTriggerPacketLoss (nextSeqId))
								return;

							RDPacket rebuiltPack = FragManager.rebuildPacket (fragCluster);

							// Update lowestSeqId to skip the missing ones
							lowestSeqId = nextSeqId + fragCluster.Count;

							// lowestSeqId jumps past the cluster; e.g. fragments 20, 21 and 22
							// found while lowestSeqId is 20 set it to 23.
							DispatchPacket (rebuiltPack, fragCluster.Count);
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

					// Packet is the one we expected (no packet loss)
					if (transport.GetCfg().triggerReliableErrors && DetectAndTriggerPacketLoss (nextSeqId))
						return;

					// When the loss check above returns early, this removal is not reached and the
					// packet stays buffered.
					packetBuffer.TryRemove(nextSeqId, out RDPacket item);

					// Update lowestSeqId to skip the missing one(s)
					lowestSeqId = nextSeqId +1;
					// lowestSeqId moves to one past the released packet, e.g. to 31 when packet 30
					// expires.
					DispatchPacket(packet);

					// Dispatch contiguous items
					while (++curIndex < buffKeys.Count)
					{
						// Follow-on dispatch stops at the first gap or fragment, leaving the rest
						// for a later pass.
						nextSeqId = buffKeys [curIndex];
						packet = packetBuffer [nextSeqId];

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


		//---------------------------------------
		private void RemoveFromPacketBuffer(List<RDPacket> packets)
		{
			// Ids no longer present are ignored by TryRemove.
			foreach (RDPacket packet in packets)
                packetBuffer.TryRemove(packet.GetSeqId(), out RDPacket existing);
		}


		// ---------------------------------------
		private bool DetectAndTriggerPacketLoss(int seqId)
		{
			// Loss means the oldest buffered id is above lowestSeqId: with lowestSeqId 7 and
			// oldest buffered id 9, 9 - 7 = 2 > 0, so loss is reported and the caller returns.
			bool packetLost	= seqId - lowestSeqId > 0;
			
			// This is not the packet we were expecting -> LOSS!
			if (packetLost)
                transport.ReliableErrorHandler("Packet loss");
			
			return packetLost;
		}


        // Outgoing packet
        public override void SendData(RDPacket packet)
        {
            // A new outbound sequence id is taken before the size check, including for packets
            // that will then be fragmented.
            packet.SetSeqId(NextOutSeq());

            // Are we exceeding MTU size? -> Frag it!
            if (packet.GetDataSize() > transport.GetCfg().mtu)
            {
                List<RDPacket> fragList = fragManager.generateFrags(packet);
                SendMulti(fragList);
            }

            // No... just send it
            else
            {
                SendSingle(packet);
            }
        }

        private void SendSingle(RDPacket packet)
        {
            ByteBuffer bb = preparePacketForSending(packet);

            transport.AddOutPacket();
            transport.AddOutBytes(bb.Array().Length);

            // Cached before transmission so an immediate NACK can find the packet.
            addUnAcked(packet);

            transport.OutgoingDataHandler(bb.Array(), packet.GetEndPoint(), TxpMode.RELIABLE_ORDERED);
        }

        private void SendMulti(List<RDPacket> packets)
        {
            foreach (RDPacket packet in packets)
            {
                SendSingle(packet);
            }
        }

        private void addUnAcked(RDPacket packet)
        {
            lock (nackPacketCache)
            {
                // Newest entries go to the front; when the cache exceeds NACK_MAX_CACHE_SIZE the
                // oldest is dropped, so only the last 34 sent packets can be resent.
                nackPacketCache.AddFirst(new UnAcked(packet, transport.GetCfg().rtxBaseTimeout, transport.GetCfg().backOffMultiplier, transport.GetCfg().maxBackoffTime));

                if (nackPacketCache.Count > NACK_MAX_CACHE_SIZE)
                {
                    nackPacketCache.RemoveLast();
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
            // Builds the id list under the cache lock, so a send or removal cannot change the list
            // during the walk.
            lock (nackPacketCache)
            {
                List<int> ret = new List<int>();
                foreach (UnAcked item in nackPacketCache)
                {
                    ret.Add(item.GetPacket().GetSeqId());
                }
                return ret;
            }
        }


        // --------------------------------------
        // Monitor interface
        public override List<string> GetBufferDump()
        {
            return packetBuffer.Values.Select(p => p.ToString()).ToList();
        }

        public override List<string> GetUnAckedDump()
        {
            lock (nackPacketCache)
            {
                List<string> ret = new List<string>();
                foreach (UnAcked item in nackPacketCache)
                {
                    ret.Add(item.GetPacket().ToString());
                }
                return ret;
            }
        }

        public override List<string> GetFragBufferDump()
        {
            return fragManager.getFragBufferDump();
        }
    }
}
