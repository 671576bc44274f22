/*
 * Settings for the reliable UDP transport: retransmission attempts and timeouts, backoff, MTU,
 * buffer sizes and expiry, and the reliable-delivery mode. serialize and Deserialize exchange a
 * subset of these fields as a fixed-order binary block. computeRtxBufferTimeout raises the buffer
 * expiry so it covers the full retransmission schedule.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    internal class TransportConfig
    {

        /// <summary>
        /// Codes for the reliable-delivery modes; reliableImpl holds one, and serialize writes it
        /// as a single byte.
        /// </summary>
        public static class ReliableImpl
        {
            public static int ACK_ACTIVE = 1;
            public static int ACK_PASSIVE = 2;
            public static int NACK_PASSIVE = 3;
        }

        public int maxRtxAttempts = 2;
        public float backOffMultiplier = 0.5f;
        /// <summary>
        /// Upper bound for any single backed-off timeout in computeRtxBufferTimeout. It is not
        /// serialized.
        /// </summary>
        public readonly int maxBackoffTime = 3000;
        public int unACKBufferSize = 500;
        public int packetBufferSize = 500;
        public int rtxBaseTimeout = 50;
        public int mtu = 1380;
        public int maxFragments = 256;
        public int fragBufferLimit = 1000;
        public int packetBufferExpiryTime = 0;

        /* Supported impl:
        * 
        * ACK_ACTIVE = 1
        * ACK_PASSIVE = 2
        * NACK_PASSIVE = 3
        * 
        */
        public int reliableImpl = ReliableImpl.ACK_ACTIVE;

        public bool triggerReliableErrors = false;


        /// <summary>
        /// Writes the fields in a fixed order into 24 bytes. mtu and both buffer sizes are narrowed
        /// to 16 bits, and maxFragments, fragBufferLimit and maxBackoffTime are left out.
        /// </summary>
        public byte[] serialize()
        {
            ByteBuffer bb = new ByteBuffer(24);
            bb.Put((byte)reliableImpl);
            bb.PutInt32(maxRtxAttempts);
            bb.PutInt32(rtxBaseTimeout);
            bb.PutFloat(backOffMultiplier);
            bb.PutInt16((short)mtu);
            bb.PutInt32(packetBufferExpiryTime);
            bb.PutInt16((short)unACKBufferSize);
            bb.PutInt16((short)packetBufferSize);
            bb.PutBool(triggerReliableErrors);
            return bb.Array();
        }

        /// <summary>
        /// Reads the fields in exactly the order serialize writes them. Fields not in the stream
        /// keep their defaults.
        /// </summary>
        public static TransportConfig Deserialize(byte[] bytes)
        {
            TransportConfig cfg = new TransportConfig();
            ByteBuffer bb = ByteBuffer.Wrap(bytes);
            cfg.reliableImpl = bb.Get();
            cfg.maxRtxAttempts = bb.GetInt32();
            cfg.rtxBaseTimeout = bb.GetInt32();
            cfg.backOffMultiplier = bb.GetFloat();
            cfg.mtu = bb.GetInt16();
            cfg.packetBufferExpiryTime = bb.GetInt32();
            cfg.unACKBufferSize = bb.GetInt16();
            cfg.packetBufferSize = bb.GetInt16();
            cfg.triggerReliableErrors = bb.GetBool();
            return cfg;
        }

        /// <summary>
        /// Sums the timeouts of all retransmission attempts and raises packetBufferExpiryTime to at
        /// least that total. With the defaults (base 50, 2 attempts, multiplier 0.5) the loop runs
        /// once: 50 + 25 = 75, so the total is 125 and the expiry rises from 0 to 125. Nothing
        /// changes when maxRtxAttempts is zero or less.
        /// </summary>
        protected static void computeRtxBufferTimeout(TransportConfig cfg)
        {
            if (cfg.maxRtxAttempts > 0)
            {

                int currRtx = cfg.rtxBaseTimeout;
                int totRtxTime = currRtx;

                if (cfg.backOffMultiplier > 0)
                {
                    for (int i = 0; i < (cfg.maxRtxAttempts - 1); i++)
                    {
                        currRtx = currRtx + (int)(currRtx * cfg.backOffMultiplier);

                        if (currRtx > cfg.maxBackoffTime)
                            currRtx = cfg.maxBackoffTime;

                        totRtxTime = totRtxTime + currRtx;
                    }
                }
                else
                {
                    // Without backoff, each attempt waits the base timeout, for example 50 * 2 =
                    // 100.
                    totRtxTime = cfg.rtxBaseTimeout * cfg.maxRtxAttempts;
                }

                // Increase the buffer expiry if needed!
                if (cfg.packetBufferExpiryTime < totRtxTime) cfg.packetBufferExpiryTime = totRtxTime;
            }
        }


        public override string ToString()
        {
            return "" +
            "+ - - - - - - - - - - - - - - - - - - - +\n" +
            "+ RDP Protocol Settings                 +\n" +
            "+ - - - - - - - - - - - - - - - - - - - +\n" +
            "  Mtu: " + mtu + "\n" +
            "  ReliableImpl: " + reliableImpl + "\n" +
            "  MaxRtxAttempts: " + maxRtxAttempts + "\n" +
            "  BackOffMultiplier: " + backOffMultiplier + "\n" +
            "  UnACKBufferSize: " + unACKBufferSize + "\n" +
            "  PacketBufferSize: " + packetBufferSize + "\n" +
            "  RtxBaseTimeout: " + rtxBaseTimeout + "\n" +
            "  PacketBufferExpiryTime: " + packetBufferExpiryTime + "\n" +
            "  TriggerReliableErrors: " + triggerReliableErrors + "\n" +
            "  MaxFragments: " + maxFragments + "\n" +
            "  FragBufferLimit: " + fragBufferLimit + "\n" +
            "+ - - - - - - - - - - - - - - - - - - - +\n";
        }

    }
}
