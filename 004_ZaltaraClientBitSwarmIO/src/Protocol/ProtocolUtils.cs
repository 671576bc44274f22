/*
 * Static helpers for the wire format: they pack and unpack the flag byte of a PacketHeader, and
 * use ByteBuffer to prefix a payload with controller and action ids or with a user id.
 */
using System;

using Zaltara.Client.Util;


namespace Zaltara.Client.BitSwarm.IO.Protocol
{
	internal class ProtocolUtils
	{
		// Packet header constants
		public static readonly int UINT16_MAX_VALUE = ((0xff) << 8) + 0xff;
		public static readonly int INT16_BYTE_SIZE = 2;
		public static readonly int INT32_BYTE_SIZE = 4;
		/// <summary>
		/// One byte of controller id plus two bytes of action id.
		/// </summary>
		public static readonly int CTRL_DATA_BYTE_SIZE = 3;

		/// <summary>
		/// The flags use distinct bits, so adding them works like OR: 0x80 compressed, 0x40
		/// encrypted, 0x20 big-sized, 0x10 raw, and the low four bits stay zero. For example,
		/// compressed plus raw gives 0x90.
		/// </summary>
		public static byte EncodePacketHeader(PacketHeader packetHeader)
		{
			byte byteHeader = 0;

			if (packetHeader.IsCompressed)
				byteHeader += 0x80;

			if (packetHeader.IsEncrypted)
				byteHeader += 0x40;

			if (packetHeader.IsBigSized)
				byteHeader += 0x20;

			if (packetHeader.IsRaw)
				byteHeader += 0x10;

			return byteHeader;
		}

		/// <summary>
		/// Reverses EncodePacketHeader and ignores the low four bits, so 0x9F decodes the same as
		/// 0x90.
		/// </summary>
		public static PacketHeader DecodePacketHeader(byte headerByte)
		{
			bool isCompressed = (headerByte & 0x80) > 0;
			bool isEncrypted = (headerByte & 0x40) > 0;
			bool isBigSized = (headerByte & 0x20) > 0;
			bool isRaw = (headerByte & 0x10) > 0;

			return new PacketHeader(isCompressed, isEncrypted, isBigSized, isRaw);
		}
		
		/// <summary>
		/// The output is data.Length + 3 bytes: ctrlId, then actId as two bytes, then data. For
		/// example, 10 data bytes give a 13-byte array.
		/// </summary>
		public static byte[] EncodeControllerData(byte[] data, byte ctrlId, short actId) 
		{
				
			ByteBuffer outBuffer = new ByteBuffer(data.Length + CTRL_DATA_BYTE_SIZE);
			outBuffer.Put(ctrlId);
			outBuffer.PutInt16(actId);
			outBuffer.Put(data);
				
			return outBuffer.Array();
		}
		  
		/// <summary>
		/// Prepends userId as four bytes, so the result is data.Length + 4 bytes long.
		/// </summary>
		public static byte[] EncodeUserId(byte[] data, int userId) 
		{
			ByteBuffer outBuffer = new ByteBuffer(data.Length + INT32_BYTE_SIZE);
			outBuffer.PutInt32(userId);
			outBuffer.Put(data);
				
			return outBuffer.Array();
		}
		
		/// <summary>
		/// C# evaluates arguments left to right, so the id byte is read before the Int16, starting
		/// at the buffer's current position.
		/// </summary>
		public static ControllerData DecodeControllerData(ByteBuffer buff)
		{
			return new ControllerData(buff.Get(), buff.GetInt16());

		}

	}
}
