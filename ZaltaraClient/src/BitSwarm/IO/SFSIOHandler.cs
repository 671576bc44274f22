/*
 * Turns outgoing requests into framed packets and sends them through the client. Incoming bytes
 * are routed to a TCP or UDP sub-handler. A write passes through a fixed sequence: optional user
 * id for raw UDP, controller and request ids, compression over a threshold, a size-limit check,
 * then transport-specific framing with optional encryption. Every step reads settings from the
 * client: threshold, message limit, encryption, reconnect and UDP state, and debug level. The
 * codec is built with this handler and calls OnDataWrite once content is binary.
 */
using Zaltara.Client.BitSwarm.IO.Protocol;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using System;

namespace Zaltara.Client.BitSwarm.IO
{
    internal class SFSIOHandler : BaseIOHandler
    {
        private readonly ILogger log;

        /// <summary>
        /// These are separate instances from the base class ones. The finalize methods encrypt with
        /// this encrypter, while OnDataWrite compresses through the inherited PacketCompressor.
        /// </summary>
        private readonly IPacketCompressor packetCompressor;
        private readonly IPacketEncrypter packetEncrypter;

        private readonly TcpIOHandler tcpHandler;
        private readonly UdpIOHandler udpHandler;

        private readonly IProtocolCodec codec;

        /// <summary>
        /// Outgoing bodies of this many bytes or more are logged by size only, with no hex dump.
        /// </summary>
        public static readonly int MAX_PACKET_DEBUG_LEN = 1024;

        public SFSIOHandler(BitSwarmClient bitSwarm) : base(bitSwarm)
        {
            log = ServiceProvider.GetLogger(GetType());

            packetEncrypter = new DefaultPacketEncrypter(bitSwarm);
            packetCompressor = new DefaultPacketCompressor();

            tcpHandler = new TcpIOHandler(this);
            udpHandler = new UdpIOHandler(this);
            codec = new SOLLAVOProtocolCodec(this);
        }

        public override IProtocolCodec Codec { get => codec; }

        public override void OnDataRead(byte[] byteData, TransportType txType)
        {
            // Null or empty input throws and never reaches either sub-handler.
            if (byteData == null || byteData.Length < 1)
                throw new InvalidOperationException("Empty data! (" + txType.ToString() + ")");

            switch (txType)
            {
                case TransportType.TCP:
                    tcpHandler.HandleRead(byteData);
                    break;

                // All three UDP kinds go to the UDP handler along with the exact kind. Any other
                // transport is only logged and dropped.
                case TransportType.UDP:
                case TransportType.UDP_RELIABLE:
                case TransportType.UDP_UNRELIABLE:
                    udpHandler.HandleRead(byteData, txType);
                    break;
                default:
                    log.Warn("Unsupported transport: {0}", txType);
                    break;
            }
        }

        public override void OnDataWrite(IRequest request)
        {
            // Content must already be a byte array here; the codec converts standard payloads with
            // ToBinary before calling this.
            byte[] bytes = (byte[])request.Content;

            // Raw UDP packets also carry the user id, so they can be sent only once MySelf is set,
            // and throw before that.
            if (request.IsRaw && request.IsUdp)
            {
                User me = BitSwarm.ElneRen.MySelf;

                if (me == null)
                {
                    throw new InvalidOperationException("Cannot send request before having logged in");
                }

                bytes = ProtocolUtils.EncodeUserId(bytes, me.Id);
            }

            // The ids are encoded into the body before compression and encryption, so both steps
            // also cover them.
            bytes = ProtocolUtils.EncodeControllerData(bytes, request.ControllerId, request.Id);

            bool compressed = false;
            // len keeps the size before compression and is used only in the debug message.
            int len = bytes.Length;

            // Compress if needed
            if (bytes.Length > BitSwarm.ConnSettings.CompressionThreshold)
            {
                byte[] uncompressed = bytes;
                bytes = PacketCompressor.Compress(bytes);
                // Use compressed data if compression is obtained...
                if (bytes != uncompressed)
                {
                    compressed = true;
                }
            }

            // Check size against limit
            int maxMessageSize = BitSwarm.MaxMessageSize;
            // The limit is checked on the possibly compressed body, before any encryption in the
            // finalize step.
            if (bytes.Length > maxMessageSize)
            {
                throw new SOLLAVOCodecException(string.Format("Message size is too big: {0} bytes, server limit is: {1} bytes", bytes.Length, maxMessageSize));
            }

            int sizeBytes = ProtocolUtils.INT16_BYTE_SIZE;

            // Bodies longer than UINT16_MAX_VALUE need a 4-byte length field, which the header
            // marks as big-sized.
            if (bytes.Length > ProtocolUtils.UINT16_MAX_VALUE)
            {
                sizeBytes = ProtocolUtils.INT32_BYTE_SIZE;
            }

            // Create packet object
            TransportType txType = request.Transport;
            // The header records compression, size width and the raw flag. Its encryption flag
            // starts false and is set only by a finalize step that actually encrypts.
            RequestPacket packet = new RequestPacket(new PacketHeader(compressed, false, sizeBytes == ProtocolUtils.INT32_BYTE_SIZE, request.IsRaw), bytes, txType);
            byte[] binData;

            // Only the TCP form gets a length field after the header byte.
            if (txType == TransportType.TCP)
            {
                binData = FinalizeTCPPacket(packet);
            }
            else
            {
                binData = FinalizeUDPPacket(packet);
            }

            //-- DEBUG only ---
            switch (BitSwarm.NetDebugLevel)
            {
                // Only the PACKET and PROTOCOL levels log here; any other level writes nothing.
                case NetDebugLevel.PACKET:
                case NetDebugLevel.PROTOCOL:
                    if (compressed && log.IsDebugEnabled)
                    {
                        log.Debug(" (cmp: {0}b / {1}b)", len, bytes.Length);
                    }

                    // The choice uses the body length, but the dump covers the full framed bytes,
                    // including header and length field.
                    if (bytes.Length < MAX_PACKET_DEBUG_LEN)
                    {
                        log.Info("Outgoing, {0}, {1}", request.Transport, ByteUtils.HexDump(binData));
                    }
                    else
                    {
                        log.Info("Outgoing, {0}, Size: {1}, Dump omitted", request.Transport, binData.Length);
                    }

                    break;
            }
            //--------------------

            BitSwarm.WriteToSocket(binData, txType);
        }

        /// <summary>
        /// Lays out one header byte, a 2- or 4-byte length, then the payload. For example, an
        /// unencrypted 300-byte body gives a buffer of 1 + 2 + 300 = 303 bytes.
        /// </summary>
        private byte[] FinalizeTCPPacket(RequestPacket packet)
        {
            PacketHeader header = packet.Header;
            byte[] payload = packet.Body;

            // Encryption is skipped while reconnecting, so those packets go out with IsEncrypted
            // false.
            if (BitSwarm.UseEncryption && !BitSwarm.IsReconnecting)
            {
                payload = packetEncrypter.Encrypt(payload);
                header.IsEncrypted = true;

                // Encryption can lengthen the payload, so a packet that fit a 16-bit length is
                // checked again. One already big-sized stays so.
                if (!header.IsBigSized)
                    header.IsBigSized = payload.Length > ProtocolUtils.UINT16_MAX_VALUE;
            }

            byte encodedHeader = ProtocolUtils.EncodePacketHeader(header);
            int sizeBytes = header.IsBigSized ? ProtocolUtils.INT32_BYTE_SIZE : ProtocolUtils.INT16_BYTE_SIZE;

            // Write to temp packet and return as output buffer
            ByteBuffer tempBuf = new ByteBuffer(1 + sizeBytes + payload.Length);

            tempBuf.Put(encodedHeader);

            if (header.IsBigSized)
            {
                tempBuf.PutInt32(payload.Length);
            }
            else
            {
                tempBuf.PutInt16((short)payload.Length);
            }

            tempBuf.Put(payload);

            return tempBuf.Array();
        }

        /// <summary>
        /// UDP framing has no length field: the buffer is just 1 header byte plus the payload.
        /// </summary>
        private byte[] FinalizeUDPPacket(RequestPacket packet)
        {
            PacketHeader header = packet.Header;
            byte[] payload = packet.Body;

            // Besides the encryption setting, UDP payloads are encrypted only once the client
            // reports UDP as connected.
            if (BitSwarm.UseEncryption && BitSwarm.IsUdpConnected)
            {
                payload = packetEncrypter.Encrypt(payload);
                header.IsEncrypted = true;
            }

            byte encodedHeader = ProtocolUtils.EncodePacketHeader(header);

            // Write to temp packet and return as output buffer
            ByteBuffer tempBuf = new ByteBuffer(1 + payload.Length);

            tempBuf.Put(encodedHeader);
            tempBuf.Put(payload);

            return tempBuf.Array();
        }
    }
}
