// A stand-in for the game server, not the real one.
using System.IO;
using System.Security.Cryptography;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.IO.Protocol;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Util;

namespace Zaltara.Server
{
    /// <summary>
    /// Turns bytes into frames and frames into bytes, as the client's IO handlers read and write
    /// them: [header byte][2- or 4-byte length][payload], the payload being
    /// [controller u8][action i16][object or raw bytes], compressed above the threshold and
    /// encrypted with AES when a key is set. One instance per connection: it keeps the partial
    /// bytes of the stream between reads.
    /// </summary>
    internal sealed class FrameCodec
    {
        private readonly DefaultPacketCompressor compressor = new DefaultPacketCompressor();
        private MemoryStream pending = new MemoryStream();

        public int CompressionThreshold;

        /// <summary>32 bytes: AES key (0-15) then IV (16-31), as the client's CryptoKey splits it. Null: no encryption.</summary>
        public byte[] CryptoKey;

        /// <summary>
        /// Set by the first encrypted frame read: only then does the client hold the key, so
        /// outgoing frames stay plain until it (the client decrypts only frames marked encrypted).
        /// </summary>
        private bool clientHasKey;

        public FrameCodec(int compressionThreshold)
        {
            CompressionThreshold = compressionThreshold;
        }

        public byte[] Encode(int controller, int action, ISFSObject obj, bool withLength = true)
        {
            return Encode(controller, action, obj.ToBinary(), false, withLength);
        }

        public byte[] EncodeRaw(int controller, int action, byte[] data, bool withLength = true)
        {
            return Encode(controller, action, data, true, withLength);
        }

        private byte[] Encode(int controller, int action, byte[] body, bool raw, bool withLength)
        {
            byte[] payload = ProtocolUtils.EncodeControllerData(body, (byte)controller, (short)action);
            bool compressed = payload.Length > CompressionThreshold;

            if (compressed)
                payload = compressor.Compress(payload);

            bool encrypted = CryptoKey != null && clientHasKey;

            if (encrypted)
                payload = Crypt(payload, true);

            bool big = payload.Length > ProtocolUtils.UINT16_MAX_VALUE;
            PacketHeader header = new PacketHeader(compressed, encrypted, big, raw);

            ByteBuffer buff = new ByteBuffer(payload.Length + 5);
            buff.Put(ProtocolUtils.EncodePacketHeader(header));

            if (withLength && big)
                buff.PutInt32(payload.Length);
            else if (withLength)
                buff.PutUInt16((ushort)payload.Length);

            buff.Put(payload);
            return buff.Array();
        }

        /// <summary>
        /// Feeds bytes read from a stream; returns every frame completed by them. Headers,
        /// lengths and payloads may be split across calls.
        /// </summary>
        public List<Frame> Feed(byte[] data, int offset, int count)
        {
            pending.Write(data, offset, count);
            byte[] buf = pending.ToArray();
            List<Frame> frames = new List<Frame>();
            int pos = 0;

            while (buf.Length - pos >= 3)
            {
                PacketHeader header = ProtocolUtils.DecodePacketHeader(buf[pos]);
                int lenSize = header.IsBigSized ? 4 : 2;

                if (buf.Length - pos < 1 + lenSize)
                    break;

                ByteBuffer lenBuff = ByteBuffer.Wrap(buf[(pos + 1)..(pos + 1 + lenSize)]);
                int len = header.IsBigSized ? lenBuff.GetInt32() : lenBuff.GetUInt16();

                if (buf.Length - pos - 1 - lenSize < len)
                    break;

                byte[] payload = buf[(pos + 1 + lenSize)..(pos + 1 + lenSize + len)];
                frames.Add(DecodePayload(buf[pos], payload));
                pos += 1 + lenSize + len;
            }

            pending = new MemoryStream();
            pending.Write(buf, pos, buf.Length - pos);
            return frames;
        }

        /// <summary>
        /// Decodes one payload whose header byte is known (a stream frame, or a UDP datagram
        /// without length): decrypts, inflates, and splits controller, action and content.
        /// </summary>
        public Frame DecodePayload(byte headerByte, byte[] payload)
        {
            PacketHeader header = ProtocolUtils.DecodePacketHeader(headerByte);

            if (header.IsEncrypted)
            {
                if (CryptoKey == null)
                    throw new InvalidDataException("Encrypted frame but no key for this session");

                payload = Crypt(payload, false);
                clientHasKey = true;
            }

            if (header.IsCompressed)
                payload = compressor.Uncompress(payload);

            ByteBuffer buff = ByteBuffer.Wrap(payload);
            ControllerData ctrl = ProtocolUtils.DecodeControllerData(buff);
            Frame frame = new Frame { Controller = ctrl.ControllerId, Action = ctrl.ActionId };

            if (header.IsRaw)
                frame.Raw = payload[3..];
            else
                frame.Params = SOLLAVOObject.NewFromBinaryData(buff);

            return frame;
        }

        private byte[] Crypt(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = CryptoKey[..16];
                aes.IV = CryptoKey[16..32];
                return encrypt ? aes.EncryptCbc(data, aes.IV) : aes.DecryptCbc(data, aes.IV);
            }
        }
    }
}
