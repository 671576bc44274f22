/*
 * Processes one received UDP datagram. It reads and strips the one-byte header, optionally logs
 * the body, then decrypts and decompresses as the header flags require, in that order, and passes
 * the result to the codec together with the raw flag. The encrypter, compressor and debug level
 * are reached through ioHandler.
 */
using System;
using System.Diagnostics;
using Zaltara.Client.BitSwarm.IO.Protocol;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// UDP Traffic IO Handler
    /// </summary>
    class UdpIOHandler : SpecializedIOHandler
    {
        /// <summary>
        /// Times the decompression step for the debug log.
        /// </summary>
        private readonly Stopwatch stopWatch;

        public UdpIOHandler(SFSIOHandler ioHandler)
            : base(ioHandler)
        {
            stopWatch = new Stopwatch();
        }

        public void HandleRead(byte[] byteData, TransportType txType)
        {
            ByteBuffer buffer = ByteBuffer.Wrap(byteData);

            // Decode the packet Header [1 Byte]
            PacketHeader packetHeader = ProtocolUtils.DecodePacketHeader(buffer.Get());

            // Copy the rest of the buffer to a byte array
            byteData = new byte[buffer.Remaining()];
            // Copies out the payload after the header byte, so every later step and the dump see
            // only the body.
            buffer.Get(byteData);

            // Rewrap the data
            buffer = ByteBuffer.Wrap(byteData);

            // Log info
            NetDebugLevel debugLevel = ioHandler.BitSwarm.NetDebugLevel;

            // Dumps only at the PACKET or PROTOCOL level; a body larger than hexDumpMaxSize is
            // logged by size alone.
            if (debugLevel == NetDebugLevel.PACKET || debugLevel == NetDebugLevel.PROTOCOL)
            {
                if (byteData.Length > hexDumpMaxSize)
                {
                    log.Info("Incoming, {0}, Size: {1}, Dump omitted", txType, byteData.Length);
                }
                else
                {
                    log.Info("Incoming, {0}, {1}", txType, ByteUtils.HexDump(byteData));
                }
            }

            // Handle decryption
            if (packetHeader.IsEncrypted)
                buffer = ByteBuffer.Wrap(ioHandler.PacketEncrypter.Decrypt(buffer.Array()));

            // Handle decompression
            if (packetHeader.IsCompressed)
            {
                // Decompression runs on the already decrypted bytes, so encryption wraps the
                // compressed body.
                byte[] compBuffer = buffer.Array();

                stopWatch.Start();
                byte[] uncompressed = ioHandler.PacketCompressor.Uncompress(compBuffer);
                stopWatch.Stop();

                // Example: 200 compressed bytes inflating to 1000 give 100 - 20000 / 1000 = 80%.
                if (log.IsDebugEnabled)
                {
                    // Log the compression stats
                    log.Debug(
                            "Original: {0}, Deflated: {1}, Comp. Ratio: {2}%, Time: {3}ms.",
                            buffer.Capacity(),
                            uncompressed.Length,
                            100 - (int)(buffer.Capacity() * 100L) / uncompressed.Length,
                            stopWatch.Elapsed.TotalMilliseconds);
                }

                // Create the decompressed buffer
                buffer = ByteBuffer.Wrap(uncompressed);
            }

            // Send data to the Codec
            Codec.OnPacketRead(buffer, txType, packetHeader.IsRaw);
        }
    }
}
