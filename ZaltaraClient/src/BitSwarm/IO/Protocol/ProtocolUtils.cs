/*
 * Static helpers for the binary wire layout: the header flags are packed into one byte, and the
 * controller id, action id or user id are written in front of a payload. Header encoding and
 * decoding are inverses for the four flag bits.
 */
using System;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    class ProtocolUtils
    {

        public static readonly int UINT16_MAX_VALUE = 65535;
        public static readonly int INT16_BYTE_SIZE = 2;
        public static readonly int INT32_BYTE_SIZE = 4;
        public static readonly int CTRL_DATA_BYTE_SIZE = 3;

        public static Byte EncodePacketHeader(PacketHeader packetHeader)
        {
            // Example: compressed plus raw gives 0x80 + 0x10 = 0x90 (144); the low four bits
            // always stay zero.
            Byte headerByte = 0;

            if (packetHeader.IsCompressed)
                headerByte += 0x80; // 128

            if (packetHeader.IsEncrypted)
                headerByte += 0x40; // 64

            if (packetHeader.IsBigSized)
                headerByte += 0x20; // 32

            if (packetHeader.IsRaw)
                headerByte += 0x10;  // 16

            return headerByte;
        }

        /// <summary>
        /// Bits other than the four flags are ignored, and the returned header's ExpectedLen stays
        /// -1.
        /// </summary>
        public static PacketHeader DecodePacketHeader(Byte headerByte)
        {
            bool isCompressed = (headerByte & 0x80) > 0;
            bool isEncrypted = (headerByte & 0x40) > 0;
            bool isBigSized = (headerByte & 0x20) > 0;
            bool isRaw = (headerByte & 0x10) > 0;

            return new PacketHeader(isCompressed, isEncrypted, isBigSized, isRaw);
        }

        public static byte[] EncodeControllerData(byte[] data, byte ctrlId, short actId)
        {
            // Layout: 1 byte of controller id, 2 bytes of action id, then the payload, so a
            // 10-byte payload becomes 13 bytes.
            ByteBuffer buff = new ByteBuffer(data.Length + CTRL_DATA_BYTE_SIZE);
            buff.Put(ctrlId);
            buff.PutInt16(actId);
            buff.Put(data);

            return buff.Array();
        }

        public static byte[] EncodeUserId(byte[] data, int userId)
        {
            // A 4-byte user id is written in front of the payload, so a 10-byte payload becomes 14
            // bytes.
            ByteBuffer buff = new ByteBuffer(data.Length + INT32_BYTE_SIZE);
            buff.PutInt32(userId);
            buff.Put(data);

            return buff.Array();
        }

        /// <summary>
        /// Reads the three controller bytes from the buffer's current position, in the order
        /// EncodeControllerData writes them.
        /// </summary>
        public static ControllerData DecodeControllerData(ByteBuffer buff)
        {
            byte ctrlId = buff.Get();
            short actionId = buff.GetInt16();

            return new ControllerData(ctrlId, actionId);
        }
    }
}
