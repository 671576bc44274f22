using System;
using System.Buffers.Binary;
using System.IO;

namespace Zaltara.Client.Util
{
	/// <summary>
	/// A conveniency class that has a similar behaviour to the Java ByteBuffer
	/// </summary>
	public class ByteBuffer
	{
		/// <summary>
		/// Reads and writes both go through this stream, so they share one cursor.
		/// </summary>
		protected readonly MemoryStream byteStream;
		/// <summary>
		/// Scratch space for the widest value, eight bytes. Every typed Put and Get reuses it, so
		/// one instance must not be used from two threads at once.
		/// </summary>
		private readonly byte[] tempArray;

		/// <summary>
		/// Instanciace a new dynamic ByteBuffer
		/// </summary>
		public ByteBuffer()
		{
			byteStream = new MemoryStream();
			tempArray = new byte[8];
		}

		/// <summary>
		/// Instanciate a new ByteBuffer with the given initial capacity
		/// </summary>
		/// <param name="size">Initial capacity in bytes</param>
		public ByteBuffer(int size)
		{
			byteStream = new MemoryStream(size);
			tempArray = new byte[8];
		}

		/// <summary>
		/// Instanciate a new ByteBUffer from an existing byte[]
		/// </summary>
		/// <param name="bytes">byte[] to wrap</param>
		public ByteBuffer(byte[] bytes)
		{
			// A stream over a caller's array has a fixed size and starts at position zero. Writes
			// overwrite those bytes and cannot grow past the array's length.
			byteStream = new MemoryStream(bytes);
			tempArray = new byte[8];
		}

		/// <summary>
		/// Creates a new ByteBuffer instance wrapping an existing byte array.
		/// </summary>
		/// <param name="bytes">The byte array to wrap.</param>
		/// <returns>A new ByteBuffer containing the specified bytes.</returns>
		public static ByteBuffer Wrap(byte[] bytes)
		{
			return new ByteBuffer(bytes);
		}

		/// <summary>
		/// Total buffer size.
		/// </summary>
		/// <returns>Total buffer size in bytes.</returns>
		public long Size()
		{
			return byteStream.Length;
		}

		/// <summary>
		/// Current capacity of the underlying stream.
		/// </summary>
		/// <returns>Buffer capacity in bytes.</returns>
		public long Capacity()
		{
			return byteStream.Capacity;
		}

		/// <summary>
		/// Current stream position
		/// </summary>
		/// <returns>Linear stream position</returns>
		public long Position()
		{
			return byteStream.Position;
		}

		/// <summary>
		/// Returns the number of bytes between the current position and the current capacity.
		/// </summary>
		public long Remaining()
		{
			// Counted against Capacity rather than Length; for a wrapped array the two are equal.
			return Capacity() - Position();
		}

		/// <summary>
		/// Checks if the current position is below the current capacity.
		/// </summary>
		public bool HasBytes()
		{
			return Position() < Capacity();
		}

		/// <summary>
		/// Resets the buffer stream position to zero.
		/// </summary>
		public void Reset()
		{
			byteStream.Position = 0;
		}

		/// <summary>
		/// Moves the stream position back by the given number of steps.
		/// </summary>
		/// <param name="steps">Number of steps to move back</param>
		public void Rewind(int steps)
		{
			// Clamps at zero rather than going negative: at position 3, Rewind(5) leaves position
			// 0.
			if ((byteStream.Position - steps) < 0)
				Reset();
			else
				byteStream.Position -= steps;
		}

		/// <summary>
		/// Returns a copy of the current buffer value.
		/// </summary>
		/// <returns>ByteBuffer value</returns>
		public byte[] Array()
		{
			// Copies the whole content from offset zero, whatever the current position is.
			return byteStream.ToArray();
		}

		/// <summary>
		/// Writes a single byte value to the byte buffer.
		/// </summary>
		/// <param name="value">byte value</param>
		public void Put(byte value)
		{
			byteStream.WriteByte(value);
		}

		/// <summary>
		/// Writes a byte array value to the byte buffer.
		/// </summary>
		public void Put(byte[] value)
		{
			WriteToStream(value, value.Length);
		}

		/// <summary>
		/// Writes a section of a byte array to the byte buffer.  
		/// </summary>
		/// <param name="value">byte[] value</param>
		/// <param name="offset">Offset position where to start copying value from</param>
		/// <param name="length">Number of bytes to write in the bytebuffer</param>
		public void Put(byte[] value, int offset, int length)
		{
			byteStream.Write(value, offset, length);
		}

		/// <summary>
		/// Writes a boolean value to the byte buffer.
		/// </summary>
		public void PutBool(bool value)
		{
			Put((byte)(value ? 1 : 0));
		}

		/// <summary>
		/// Writes an unsigned short value to the byte buffer.
		/// </summary>
		public void PutUInt16(UInt16 value)
		{
			// Big-endian: 0x1234 is written as 0x12 then 0x34.
			BinaryPrimitives.WriteUInt16BigEndian(tempArray, value);
			WriteToStream(tempArray, 2);
		}

		/// <summary>
		/// Writes a signed short value to the byte buffer.
		/// </summary>
		public void PutInt16(Int16 value)
		{
			BinaryPrimitives.WriteInt16BigEndian(tempArray, value);
			WriteToStream(tempArray, 2);
		}

		/// <summary>
		/// Writes an unsigned int value to the byte buffer.
		/// </summary>
		public void PutUInt32(UInt32 value)
		{
			BinaryPrimitives.WriteUInt32BigEndian(tempArray, value);
			WriteToStream(tempArray, 4);
		}

		/// <summary>
		/// Writes an signed int value to the byte buffer.
		/// </summary>
		public void PutInt32(Int32 value)
		{
			BinaryPrimitives.WriteInt32BigEndian(tempArray, value);
			WriteToStream(tempArray, 4);
		}

		/// <summary>
		/// Writes an UInt64 value to the byte buffer.
		/// </summary>
		public void PutUInt64(UInt64 value)
		{
			BinaryPrimitives.WriteUInt64BigEndian(tempArray, value);
			WriteToStream(tempArray, 8);
		}

		/// <summary>
		/// Writes an Int64 value to the byte buffer.
		/// </summary>
		public void PutInt64(Int64 value)
		{
			BinaryPrimitives.WriteInt64BigEndian(tempArray, value);
			WriteToStream(tempArray, 8);
		}

		/// <summary>
		/// Writes a float value to the byte buffer.
		/// </summary>
		public void PutFloat(float value)
		{
			BinaryPrimitives.WriteSingleBigEndian(tempArray, value);
			WriteToStream(tempArray, 4);
		}

		/// <summary>
		/// Writes a double value to the byte buffer.
		/// </summary>
		public void PutDouble(double value)
		{
			BinaryPrimitives.WriteDoubleBigEndian(tempArray, value);
			WriteToStream(tempArray, 8);
		}

		/// <summary>
		/// Writes only the first length bytes, so bytes left in tempArray by earlier wider values
		/// are never emitted.
		/// </summary>
		private void WriteToStream(byte[] data, int length)
		{
			byteStream.Write(data, 0, length);
		}

		public byte Get()
		{
			// ReadByte returns -1 at the end, and that is turned into an exception instead of a
			// byte.
			int b = byteStream.ReadByte();
			if (b == -1)
				throw new EndOfStreamException();
			return (byte)b;
		}

		public void Get(byte[] bytes)
		{
			Get(bytes, 0, bytes.Length);
		}

		public void Get(byte[] bytes, int offset, int length)
		{
			// Fewer bytes than asked for means the end was reached, as for Get().
			if (byteStream.Read(bytes, offset, length) < length)
				throw new EndOfStreamException();
		}

		public bool GetBool()
		{
			// Only 0x01 reads as true; 0x00, 0x02 and every other byte read as false.
			return Get() == 0x01;
		}

		public UInt16 GetUInt16()
		{
			// ReadExactly throws EndOfStreamException when fewer than two bytes remain.
			byteStream.ReadExactly(tempArray, 0, 2);
			return BinaryPrimitives.ReadUInt16BigEndian(tempArray);
		}

		public Int16 GetInt16()
		{
			byteStream.ReadExactly(tempArray, 0, 2);
			return BinaryPrimitives.ReadInt16BigEndian(tempArray);
		}

		public UInt32 GetUInt32()
		{
			byteStream.ReadExactly(tempArray, 0, 4);
			return BinaryPrimitives.ReadUInt32BigEndian(tempArray);
		}

		public Int32 GetInt32()
		{
			byteStream.ReadExactly(tempArray, 0, 4);
			return BinaryPrimitives.ReadInt32BigEndian(tempArray);
		}

		public UInt64 GetUInt64()
		{
			byteStream.ReadExactly(tempArray, 0, 8);
			return BinaryPrimitives.ReadUInt64BigEndian(tempArray);
		}

		public Int64 GetInt64()
		{
			byteStream.ReadExactly(tempArray, 0, 8);
			return BinaryPrimitives.ReadInt64BigEndian(tempArray);
		}

		public float GetFloat()
		{
			byteStream.ReadExactly(tempArray, 0, 4);
			return BinaryPrimitives.ReadSingleBigEndian(tempArray);
		}


		public double GetDouble()
		{
			byteStream.ReadExactly(tempArray, 0, 8);
			return BinaryPrimitives.ReadDoubleBigEndian(tempArray);
		}

	}


	/// <summary>
	/// Static helpers for raw byte arrays and ByteBuffer contents.
	/// </summary>
	internal static class ByteUtils
	{
		/// <summary>
		/// Create a new byte array with the required size
		/// </summary>
		/// <param name="source">Source byte[]</param>
		/// <param name="pos">Start copy from this position</param>
		/// <param name="size">Size of the destination byte[]</param>
		public static byte[] ResizeByteArray(byte[] source, int pos, int size)
		{
			byte[] dest = new byte[size];
			// Copies size bytes starting at pos: from a 10-byte source, pos 2 and size 4 give
			// bytes 2 to 5. Throws when pos plus size exceeds the source length.
			Array.Copy(source, pos, dest, 0, size);

			return dest;
		}

		/// <summary>
		/// Dump a HexDump of a byte[]
		/// </summary>
		/// <param name="bytes">byte[] source to dump</param>
		/// <returns>Hexdumped string</returns>
		public static string HexDump(byte[] bytes)
		{
			return Serialization.DefaultObjectDumpFormatter.HexDump(bytes);
		}

		/// <summary>
		/// Dump a HexDump of a ByteBuffer
		/// </summary>
		/// <param name="buff">ByteBuffer source to dump</param>
		/// <returns>Hexdumped string</returns>
		public static string HexDump(ByteBuffer buff)
		{
			// Dumps the full content, not just the bytes after the current position.
			return Serialization.DefaultObjectDumpFormatter.HexDump(buff.Array());
		}
	}
}
