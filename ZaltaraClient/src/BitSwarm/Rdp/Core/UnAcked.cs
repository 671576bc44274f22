/*
 * Tracks one sent packet awaiting acknowledgement: when it was created, when it was last sent, how
 * often it was retransmitted, and the current timeout. A caller polls IsExpired and, on expiry,
 * calls RetryOneMoreTime. That resets the send time and grows the timeout by the backoff
 * multiplier up to a cap. A static counter totals retransmissions across every instance.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;
using System;
using System.Threading;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    internal class UnAcked
    {
        /// <summary>
        /// Shared by all instances and read through GetTotPacketRtxCount.
        /// </summary>
        private static long totPacketRtxCount = 0;
        private long creationTime;
        private long tStamp;
        private RDPacket packet;
        private int rtxCount;
        private int rtxTimeout;
        private float backoffMultiplier;
        private int maxBackoffMillis;


        public UnAcked(RDPacket packet, long tStamp, int rtxTimeout, float backoffMultiplier, int maxBackoffMillis)
        {
            creationTime = tStamp;
            this.rtxTimeout = rtxTimeout;
            this.backoffMultiplier = backoffMultiplier;
            this.maxBackoffMillis = maxBackoffMillis;
            Interlocked.Exchange(ref this.tStamp, tStamp);
            this.packet = packet;
            this.rtxCount = 0;
        }

        public UnAcked(RDPacket packet, int rtxTimeout, float backoffMultiplier, int maxBackoffMillis) : this(packet, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), rtxTimeout, backoffMultiplier, maxBackoffMillis) { }

        public RDPacket GetPacket()
        {
            return packet;
        }

        public long GetTimeStamp()
        {
            return tStamp;
        }

        /// <summary>
        /// Expired once the time since the last send reaches the current timeout. For example, a
        /// packet sent at 1000 with timeout 50 is expired from 1050 on.
        /// </summary>
        public bool IsExpired()
        {
            long currTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return ((currTime - tStamp) >= rtxTimeout);
        }

        public int GetRtxCount()
        {
            return rtxCount;
        }

        public int GetRtxTimeout()
        {
            return rtxTimeout;
        }

        public void SetTimeStamp(long value)
        {
            Interlocked.Exchange(ref tStamp, value);
        }

        public long GetCreationTime()
        {
            return creationTime;
        }

        /// <summary>
        /// Each retry restarts the clock and enlarges the timeout used by the next IsExpired check.
        /// </summary>
        public void RetryOneMoreTime()
        {
            rtxCount++;

            Interlocked.Exchange(ref tStamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            rtxTimeout = ApplyExpBackoff(rtxTimeout);
            totPacketRtxCount++;
        }

        /// <summary>
        /// Adds the timeout times the multiplier, capped at maxBackoffMillis. With 0.5, a timeout
        /// of 50 becomes 75, then 112, then 168. A zero multiplier, or a value already at the cap,
        /// is returned unchanged.
        /// </summary>
        private int ApplyExpBackoff(int currValue)
        {
            if (backoffMultiplier == 0 || currValue == maxBackoffMillis) return currValue;

            int newVal = currValue + (int)(currValue * backoffMultiplier);

            if (newVal > maxBackoffMillis)
                return maxBackoffMillis;
            else
                return newVal;
        }

        public static long GetTotPacketRtxCount()
        {
            return totPacketRtxCount;
        }

        public override string ToString()
        {
            return string.Format("(id: {0}, next rtx: {1})", GetPacket().GetSeqId(), rtxTimeout);
        }
    }
}
