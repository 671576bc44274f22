using System;
using System.Diagnostics;
using Zaltara.Client.Core;
using Zaltara.Client.BitSwarm.IO.Protocol;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.IO
{
    internal class TcpIOHandler : SpecializedIOHandler
    {
        readonly Stopwatch stopWatch;
        PacketReadState readState = PacketReadState.WaitNewPacket;
        PendingPacket pendingPacket;

        public TcpIOHandler(SFSIOHandler ioHandler) : base(ioHandler)
        {
            stopWatch = new Stopwatch();
        }

        public void HandleRead(byte[] data)
        {
            if (data.Length == 0)
            {
                throw new InvalidOperationException("Got empty TCP packet: no readable bytes available!");
            }

            ProcessedPacket processedPacket;

            var level = ioHandler.BitSwarm.NetDebugLevel;
            if (level == NetDebugLevel.PACKET || level == NetDebugLevel.PROTOCOL)
            {
                if (data.Length > hexDumpMaxSize)
                {
                    log.Info("Incoming, TCP, Size: {0}, Dump omitted", data.Length);
                }
                else
                {
                    log.Info("Incoming, TCP, {0}", ByteUtils.HexDump(data));
                }
            }

            try
            {
                while (data.Length > 0)
                {
                    if (log.IsDebugEnabled)
                        log.Debug("ReadState: {0}", readState);

                    // New packet detection
                    if (readState == PacketReadState.WaitNewPacket)
                    {
                        processedPacket = HandleNewPacket(data);
                        readState = processedPacket.State;
                        data = processedPacket.Data;
                    }

                    // Read packet size (game server only)
                    if (readState == PacketReadState.WaitDataSize)
                    {
                        processedPacket = HandleDataSize(data);
                        readState = processedPacket.State;
                        data = processedPacket.Data;
                    }

                    // Read packet size piece by piece
                    if (readState == PacketReadState.WaitDataSizeFragment)
                    {
                        processedPacket = HandleDataSizeFragment(data);
                        readState = processedPacket.State;
                        data = processedPacket.Data;
                    }

                    // Read packet data
                    if (readState == PacketReadState.WaitData)
                    {
                        processedPacket = HandlePacketData(data);
                        readState = processedPacket.State;
                        data = processedPacket.Data;
                    }
                }

            }
            catch (Exception err)
            {
                log.Exception(LogLevel.WARN, err.Message, err);
                readState = PacketReadState.WaitNewPacket;
            }
        }

        /**
         * Based on the header byte, we should know what we are dealing with in this packet: if we are dealing
         * for example with a large packet we need to read the data size field as a 32 Bit integer for example.
         * 
         * @param data - first packet of bytes to check
         * @return - a ProcessedPacket containing state + data.
         * */
        ProcessedPacket HandleNewPacket(byte[] data)
        {
            PacketHeader header = ProtocolUtils.DecodePacketHeader(data[0]);
            pendingPacket = new PendingPacket(header);
            data = ByteUtils.ResizeByteArray(data, 1, data.Length - 1);

            return new ProcessedPacket(PacketReadState.WaitDataSize, data);
        }

        /**
         * This method is used to find out the size of the incoming packet, if it is a big one we should read 4 bytes to get it right, so
         * we compose a 4 position bytearray and later transform it into a int. 
         * 
         * If the data chunk is not big enough to compose the size we can try to readit after more data is received. We store the current
         * data and then process the new chunk correctly.
         * 
         * This works for the regular SOLLAVO 32 bit int size packets and also for the game server packets which use a short 16 bit.
         * 
         * @param data - the packet chunk to process
         * @return - a ProcessedPacket containing state + data.
         */
        ProcessedPacket HandleDataSize(byte[] data)
        {
            PacketReadState state = PacketReadState.WaitData;

            int packetLen = -1;
            int packetLenSize = ProtocolUtils.INT16_BYTE_SIZE;

            // Use 32 bit unsigned integer
            if (pendingPacket.Header.IsBigSized)
            {

                if (data.Length >= ProtocolUtils.INT32_BYTE_SIZE)
                {
                    packetLen = ByteBuffer.Wrap(data).GetInt32();
                }

                packetLenSize = ProtocolUtils.INT32_BYTE_SIZE;

                if (log.IsDebugEnabled) log.Debug("Big Sized Packet: {0}", packetLen == -1 ? "Unknown" : packetLen);
            }

            // Use 16 bit unsigned integer (game server packets only)
            else
            {
                if (data.Length >= ProtocolUtils.INT16_BYTE_SIZE)
                {
                    int b = data[0] & 0xFF;
                    int e = data[1] & 0xFF;
                    packetLen = (b * 256) + e;
                }

                if (log.IsDebugEnabled) log.Debug("Small Sized Packet: {0}", packetLen == -1 ? "Unknown" : packetLen);
            }

            if (packetLen > -1)
            {
                pendingPacket.Header.ExpectedLen = packetLen;

                pendingPacket.Buffer = new ByteBuffer(packetLen);

                data = ByteUtils.ResizeByteArray(data, packetLenSize, data.Length - packetLenSize);
            }
            else
            {
                state = PacketReadState.WaitDataSizeFragment;
                ByteBuffer buff = new ByteBuffer(ProtocolUtils.INT32_BYTE_SIZE);
                buff.Put(data);

                pendingPacket.Buffer = buff;

                data = Array.Empty<byte>();

            }


            return new ProcessedPacket(state, data);
        }

        /**
         * This method is used to manage the fragmentation of the DataSize header: this occurs when it's not possible to
         * get a full integer out of the currently available data.
         * 
         * We allocate a 4 bytes buffer and store the data until we can recompose a valid integer and we can set the 
         * expected data size correctly. This is necessary to start reading and composing the PendingPacket.
         * 
         * Once done we are ready to proceed to the actual reading of the packet.
         * 
         * @param data - the packet chunk to process
         * @return - a ProcessedPacket containing state + data.
         */
        ProcessedPacket HandleDataSizeFragment(byte[] data)
        {
            if (log.IsDebugEnabled) log.Debug("Handling DataSize fragment");

            PacketReadState state = PacketReadState.WaitDataSizeFragment;
            ByteBuffer buffer = (ByteBuffer)pendingPacket.Buffer;
            int remains = (int)(pendingPacket.Header.IsBigSized ?
                ProtocolUtils.INT32_BYTE_SIZE - buffer.Position() :
                ProtocolUtils.INT16_BYTE_SIZE - buffer.Position());

            if (data.Length >= remains)
            {
                buffer.Put(data, 0, remains);
                buffer.Reset();

                int packetLength = pendingPacket.Header.IsBigSized ?
                    buffer.GetInt32() :
                    buffer.GetUInt16();
                
                if (log.IsDebugEnabled)
                    log.Debug("DataSize found: {0}", packetLength);

                pendingPacket.Header.ExpectedLen = packetLength;
                pendingPacket.Buffer = new ByteBuffer(packetLength);
                
                state = PacketReadState.WaitData;
                if (data.Length > remains)
                {
                    data = ByteUtils.ResizeByteArray(data, remains, data.Length - remains);

                }
                else
                {
                    data = Array.Empty<byte>();
                }

            }
            else
            {
                buffer.Put(data);
                data = Array.Empty<byte>();
            }


            return new ProcessedPacket(state, data);
        }

        /**
         * This methods actually reads the incoming packet data, it also checks if the data needs to be decompressed/decrypted.
         * 
         * If the incoming data is smaller than the expected size (which can happen often) it just stores it in the buffer and
         * waits for the next chunk of data. Data is only processed when complete, otherwise we risk to lose packets.
         * 
         * @param data- the packet chunk to process
         * @return - a ProcessedPacket containing state + data.
         */
        ProcessedPacket HandlePacketData(byte[] data)
        {
            PacketReadState state = PacketReadState.WaitData;
            ByteBuffer packetBuffer = (ByteBuffer)pendingPacket.Buffer;
            int remains = (int)packetBuffer.Remaining();
            bool hasMore = data.Length > remains;

            // The chunk of Data matches the data we need to complete the packet
            // Or the chunk of data is too big (sticky packet) and we only need to strip what we need
            if (data.Length >= remains)
            {
                packetBuffer.Put(data, 0, remains);
                packetBuffer.Reset();

                if (pendingPacket.Header.ExpectedLen != packetBuffer.Capacity())
                {
                    throw new InvalidOperationException("Expected data size differs from the buffer capacity! Expected: " + pendingPacket.Header.ExpectedLen + ", Buffer size: " + packetBuffer.Capacity());
                }

                if (log.IsDebugEnabled)
                    log.Debug("<<< PACKET COMPLETE >>>");

                // Decrypt if needed
                if (pendingPacket.Header.IsEncrypted)
                {
                    byte[] decodedData = ioHandler.PacketEncrypter.Decrypt(packetBuffer.Array());
                    packetBuffer = ByteBuffer.Wrap(decodedData);
                }

                // Uncompress if needed
                if (pendingPacket.Header.IsCompressed)
                {
                    byte[] cbuff = packetBuffer.Array();
                    stopWatch.Start();

                    byte[] ucbuffer = ioHandler.PacketCompressor.Uncompress(cbuff);

                    stopWatch.Stop();

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Original: {0}, Deflated: {1}, Comp. Ratio: {2}%, Time: {3}ms.", packetBuffer.Capacity(), ucbuffer.Length, 100 - (int)(packetBuffer.Capacity() * 100L) / ucbuffer.Length, stopWatch.Elapsed.TotalMilliseconds);
                    }

                    packetBuffer = ByteBuffer.Wrap(ucbuffer);
                }

                // Set new state
                state = PacketReadState.WaitNewPacket;

                // Emit the new data
                Codec.OnPacketRead(packetBuffer, TransportType.TCP, pendingPacket.Header.IsRaw);
            }
            // The chunk of Data is too small so we store the current data and wait for more
            else
            {
                packetBuffer.Put(data);

                if (log.IsDebugEnabled)
                    log.Debug("Not enough data, store and wait fore more");
            }

            // Take care of remaining bytes in the data array
            if (hasMore)
            {
                data = ByteUtils.ResizeByteArray(data, remains, data.Length - remains);
            }
            else
            {
                data = Array.Empty<byte>();
            }

            return new ProcessedPacket(state, data);
        }
    }
}
