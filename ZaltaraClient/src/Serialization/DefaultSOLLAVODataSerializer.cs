/*
 * Turns SOLLAVO objects and arrays into bytes and back, using the layout described on the class.
 * Encoding starts at WriteObject or WriteArray, which write a type byte and a count and then pass
 * each entry to WriteValue; WriteValue recurses back into them for nested containers. Decoding
 * first checks the top type byte with ExpectType, then ReadObject or ReadArray loop over
 * ReadValue, which reads each type byte and dispatches on it. Every read moves the buffer
 * position, so reads must follow the written byte order exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Util;

namespace Zaltara.Client.Serialization
{
    /// <summary>
    /// Every value is a type byte (the SOLLAVODataType number) followed by its payload, big-endian.
    /// Objects are [18][count i16] then key (u16 length + UTF-8) and value per entry; arrays are
    /// [17][count i16] then the values. Strings carry their UTF-8 byte length before the bytes:
    /// 1 byte for SHORT_STRING, 2 for STRING, 4 for TEXT. Typed arrays are [count i16] then the
    /// untagged elements, except BYTE_ARRAY, which is [length i32] then the bytes.
    /// </summary>
    internal class DefaultSOLLAVODataSerializer : ISFSDataSerializer
    {
        /// <summary>
        /// One shared instance is enough, because the class keeps no fields between calls and each
        /// encoding call creates its own buffer.
        /// </summary>
        private static readonly DefaultSOLLAVODataSerializer instance = new DefaultSOLLAVODataSerializer();

        public static DefaultSOLLAVODataSerializer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the serializer.
        /// </summary>
        private DefaultSOLLAVODataSerializer()
        {
        }

        public byte[] Object2Binary(ISFSObject obj)
        {
            // A fresh buffer per call, so calls never share written bytes.
            ByteBuffer buff = new ByteBuffer();
            WriteObject(buff, obj);
            return buff.Array();
        }

        public byte[] Array2Binary(ISFSArray array)
        {
            ByteBuffer buff = new ByteBuffer();
            WriteArray(buff, array);
            return buff.Array();
        }

        public ISFSArray Binary2Array(byte[] data)
        {
            ByteBuffer buff = ByteBuffer.Wrap(data);

            try
            {
                // A first byte other than the array type (17) fails at once with "Invalid data
                // type".
                ExpectType(buff, SOLLAVODataType.SOLLAVO_ARRAY);
                return ReadArray(buff);
            }
            catch (EndOfStreamException)
            {
                // Only EndOfStreamException is translated; a SOLLAVOCodecError raised by the reads
                // themselves passes through unchanged.
                throw new SOLLAVOCodecError("Truncated SOLLAVOArray data");
            }
        }

        /// <summary>
        /// Reads from the buffer's current position.
        /// </summary>
        public ISFSObject Binary2Object(ByteBuffer data)
        {
            // The buffer's position ends just after the object, so a caller can keep reading
            // whatever follows in the same buffer.
            try
            {
                ExpectType(data, SOLLAVODataType.SOLLAVO_OBJECT);
                return ReadObject(data);
            }
            catch (EndOfStreamException)
            {
                throw new SOLLAVOCodecError("Truncated SOLLAVOObject data");
            }
        }

        public ISFSObject Binary2Object(byte[] data)
        {
            return Binary2Object(ByteBuffer.Wrap(data));
        }

        // ============================================================
        // Encoding
        // ============================================================

        private void WriteObject(ByteBuffer buff, ISFSObject obj)
        {
            // For an object with one entry under key "a", the bytes start 18, then the count 00
            // 01, then the key length 00 01 and 61 for "a", then the value's type byte and
            // payload.
            buff.Put((byte) SOLLAVODataType.SOLLAVO_OBJECT);
            // The entry count must fit a signed int16, so more than 32767 keys makes WriteCount
            // throw.
            WriteCount(buff, obj.Size());

            foreach (string key in obj.GetKeys())
            {
                // Keys always use a 2-byte length, so a key over 65535 UTF-8 bytes throws.
                WriteUtf(buff, key, 2);
                WriteValue(buff, obj.GetData(key));
            }
        }

        private void WriteArray(ByteBuffer buff, ISFSArray array)
        {
            buff.Put((byte) SOLLAVODataType.SOLLAVO_ARRAY);
            WriteCount(buff, array.Size());

            for (int i = 0; i < array.Size(); i++)
            {
                // Elements are written in index order, the same order ReadArray adds them back.
                WriteValue(buff, array.GetWrappedElementAt(i));
            }
        }

        private void WriteValue(ByteBuffer buff, SOLLAVODataWrapper wrapper)
        {
            // The written type comes from the wrapper's Type, not from the runtime type of Data,
            // so Data must match it or the casts below fail.
            SOLLAVODataType type = (SOLLAVODataType) wrapper.Type;
            object data = wrapper.Data;

            // Containers write their own type byte.
            if (type == SOLLAVODataType.SOLLAVO_OBJECT)
            {
                WriteObject(buff, (ISFSObject) data);
                return;
            }

            if (type == SOLLAVODataType.SOLLAVO_ARRAY)
            {
                WriteArray(buff, (ISFSArray) data);
                return;
            }

            // Each non-container value gets its type byte here, before the switch writes the
            // payload.
            buff.Put((byte) type);

            switch (type)
            {
                case SOLLAVODataType.NULL:
                    // NULL has no payload; the type byte alone stands for it.
                    break;
                case SOLLAVODataType.BOOL:
                    buff.PutBool((bool) data);
                    break;
                case SOLLAVODataType.BYTE:
                    buff.Put((byte) data);
                    break;
                case SOLLAVODataType.SHORT:
                    buff.PutInt16((short) data);
                    break;
                case SOLLAVODataType.INT:
                    buff.PutInt32((int) data);
                    break;
                case SOLLAVODataType.LONG:
                    buff.PutInt64((long) data);
                    break;
                case SOLLAVODataType.FLOAT:
                    buff.PutFloat((float) data);
                    break;
                case SOLLAVODataType.DOUBLE:
                    buff.PutDouble((double) data);
                    break;
                case SOLLAVODataType.SHORT_STRING:
                    WriteUtf(buff, (string) data, 1);
                    break;
                case SOLLAVODataType.STRING:
                    WriteUtf(buff, (string) data, 2);
                    break;
                case SOLLAVODataType.TEXT:
                    WriteUtf(buff, (string) data, 4);
                    break;
                case SOLLAVODataType.VECTOR2:
                    WriteVector2(buff, (SOLLAVOVector2) data);
                    break;
                case SOLLAVODataType.VECTOR3:
                    WriteVector3(buff, (SOLLAVOVector3) data);
                    break;
                case SOLLAVODataType.BYTE_ARRAY:
                    byte[] bytes = (byte[]) data;
                    // Byte arrays use an int32 length instead of the int16 count, so they are not
                    // held to the 32767 limit of WriteCount.
                    buff.PutInt32(bytes.Length);
                    buff.Put(bytes);
                    break;
                case SOLLAVODataType.BOOL_ARRAY:
                    // Typed arrays go through WriteCollection: an int16 count, then untagged
                    // elements, each written by the buffer method passed in.
                    WriteCollection(buff, (ICollection<bool>) data, buff.PutBool);
                    break;
                case SOLLAVODataType.SHORT_ARRAY:
                    WriteCollection(buff, (ICollection<short>) data, buff.PutInt16);
                    break;
                case SOLLAVODataType.INT_ARRAY:
                    WriteCollection(buff, (ICollection<int>) data, buff.PutInt32);
                    break;
                case SOLLAVODataType.LONG_ARRAY:
                    WriteCollection(buff, (ICollection<long>) data, buff.PutInt64);
                    break;
                case SOLLAVODataType.FLOAT_ARRAY:
                    WriteCollection(buff, (ICollection<float>) data, buff.PutFloat);
                    break;
                case SOLLAVODataType.DOUBLE_ARRAY:
                    WriteCollection(buff, (ICollection<double>) data, buff.PutDouble);
                    break;
                case SOLLAVODataType.SHORT_STRING_ARRAY:
                    // Each element carries its own 1-byte length, so one element over 255 bytes
                    // ends the whole write with an exception.
                    WriteCollection(buff, (ICollection<string>) data, s => WriteUtf(buff, s, 1));
                    break;
                case SOLLAVODataType.STRING_ARRAY:
                    WriteCollection(buff, (ICollection<string>) data, s => WriteUtf(buff, s, 2));
                    break;
                case SOLLAVODataType.VECTOR2_ARRAY:
                    WriteCollection(buff, (ICollection<SOLLAVOVector2>) data, v => WriteVector2(buff, v));
                    break;
                case SOLLAVODataType.VECTOR3_ARRAY:
                    WriteCollection(buff, (ICollection<SOLLAVOVector3>) data, v => WriteVector3(buff, v));
                    break;
                default:
                    // A type with no case here cannot be encoded, and the whole call fails.
                    throw new SOLLAVOCodecError("Unknown data type: " + wrapper.Type);
            }
        }

        private void WriteCollection<T>(ByteBuffer buff, ICollection<T> items, Action<T> write)
        {
            // The count comes from ICollection.Count and is written before any element.
            WriteCount(buff, items.Count);

            foreach (T item in items)
                write(item);
        }

        private void WriteCount(ByteBuffer buff, int count)
        {
            // The count goes out as a signed int16. Without this check, 40000 would be cast to
            // -25536 and the reader would reject it.
            if (count > short.MaxValue)
                throw new SOLLAVOCodecError("Too many elements: " + count + ", the limit is " + short.MaxValue);

            buff.PutInt16((short) count);
        }

        /// <summary>
        /// Writes the UTF-8 byte length in lenSize bytes (1, 2 or 4), then the bytes.
        /// </summary>
        private void WriteUtf(ByteBuffer buff, string str, int lenSize)
        {
            // The limits are on UTF-8 bytes, not characters: "é" takes two bytes, so a short
            // string of 128 of them (256 bytes) is already too long.
            byte[] bytes = Encoding.UTF8.GetBytes(str);

            switch (lenSize)
            {
                case 1:
                    if (bytes.Length > byte.MaxValue)
                        throw new SOLLAVOCodecError("Short string too long: " + bytes.Length + " bytes, the limit is 255");
                    buff.Put((byte) bytes.Length);
                    break;
                case 2:
                    if (bytes.Length > ushort.MaxValue)
                        throw new SOLLAVOCodecError("String too long: " + bytes.Length + " bytes, the limit is 65535");
                    buff.PutUInt16((ushort) bytes.Length);
                    break;
                default:
                    // Any lenSize other than 1 or 2 writes an int32 length; TEXT passes 4.
                    buff.PutInt32(bytes.Length);
                    break;
            }

            buff.Put(bytes);
        }

        private void WriteVector2(ByteBuffer buff, SOLLAVOVector2 vec)
        {
            // X is written before Y, the order ReadVector2 reads them back.
            buff.PutFloat(vec.X);
            buff.PutFloat(vec.Y);
        }

        private void WriteVector3(ByteBuffer buff, SOLLAVOVector3 vec)
        {
            buff.PutFloat(vec.X);
            buff.PutFloat(vec.Y);
            buff.PutFloat(vec.Z);
        }

        // ============================================================
        // Decoding
        // ============================================================

        private void ExpectType(ByteBuffer buff, SOLLAVODataType expected)
        {
            // Get consumes the byte, so a successful check leaves the buffer positioned at the
            // count.
            byte type = buff.Get();

            if (type != (byte) expected)
                throw new SOLLAVOCodecError("Invalid data type: " + type + ", expected " + expected);
        }

        /// <summary>
        /// Reads the entries after the type byte.
        /// </summary>
        private SOLLAVOObject ReadObject(ByteBuffer buff)
        {
            SOLLAVOObject obj = new SOLLAVOObject();
            // ReadCount refuses negative counts; a count of 0 gives an empty object.
            int count = ReadCount(buff);

            for (int i = 0; i < count; i++)
            {
                // Each key is read before its value, the same order WriteObject writes them.
                string key = ReadUtf(buff, 2);
                obj.Put(key, ReadValue(buff));
            }

            return obj;
        }

        /// <summary>
        /// Reads the elements after the type byte.
        /// </summary>
        private SOLLAVOArray ReadArray(ByteBuffer buff)
        {
            SOLLAVOArray array = new SOLLAVOArray();
            int count = ReadCount(buff);

            for (int i = 0; i < count; i++)
                array.Add(ReadValue(buff));

            return array;
        }

        private SOLLAVODataWrapper ReadValue(ByteBuffer buff)
        {
            // A byte gives an id from 0 to 255; an id that matches no case below throws "Unknown
            // data type".
            int typeId = buff.Get();
            SOLLAVODataType type = (SOLLAVODataType) typeId;
            object data;

            switch (type)
            {
                case SOLLAVODataType.NULL:
                    data = null;
                    break;
                case SOLLAVODataType.BOOL:
                    data = buff.GetBool();
                    break;
                case SOLLAVODataType.BYTE:
                    data = buff.Get();
                    break;
                case SOLLAVODataType.SHORT:
                    data = buff.GetInt16();
                    break;
                case SOLLAVODataType.INT:
                    data = buff.GetInt32();
                    break;
                case SOLLAVODataType.LONG:
                    data = buff.GetInt64();
                    break;
                case SOLLAVODataType.FLOAT:
                    data = buff.GetFloat();
                    break;
                case SOLLAVODataType.DOUBLE:
                    data = buff.GetDouble();
                    break;
                case SOLLAVODataType.SHORT_STRING:
                    data = ReadUtf(buff, 1);
                    break;
                case SOLLAVODataType.STRING:
                    data = ReadUtf(buff, 2);
                    break;
                case SOLLAVODataType.TEXT:
                    data = ReadUtf(buff, 4);
                    break;
                case SOLLAVODataType.VECTOR2:
                    data = ReadVector2(buff);
                    break;
                case SOLLAVODataType.VECTOR3:
                    data = ReadVector3(buff);
                    break;
                case SOLLAVODataType.BYTE_ARRAY:
                    // The int32 length is read first and then checked by ReadBytes against the
                    // bytes left, so a negative or oversized length throws.
                    data = ReadBytes(buff, buff.GetInt32());
                    break;
                case SOLLAVODataType.BOOL_ARRAY:
                    // Typed arrays always come back as List<T>, whatever collection type was
                    // written.
                    data = ReadCollection(buff, buff.GetBool);
                    break;
                case SOLLAVODataType.SHORT_ARRAY:
                    data = ReadCollection(buff, buff.GetInt16);
                    break;
                case SOLLAVODataType.INT_ARRAY:
                    data = ReadCollection(buff, buff.GetInt32);
                    break;
                case SOLLAVODataType.LONG_ARRAY:
                    data = ReadCollection(buff, buff.GetInt64);
                    break;
                case SOLLAVODataType.FLOAT_ARRAY:
                    data = ReadCollection(buff, buff.GetFloat);
                    break;
                case SOLLAVODataType.DOUBLE_ARRAY:
                    data = ReadCollection(buff, buff.GetDouble);
                    break;
                case SOLLAVODataType.SHORT_STRING_ARRAY:
                    data = ReadCollection(buff, () => ReadUtf(buff, 1));
                    break;
                case SOLLAVODataType.STRING_ARRAY:
                    data = ReadCollection(buff, () => ReadUtf(buff, 2));
                    break;
                case SOLLAVODataType.VECTOR2_ARRAY:
                    data = ReadCollection(buff, () => ReadVector2(buff));
                    break;
                case SOLLAVODataType.VECTOR3_ARRAY:
                    data = ReadCollection(buff, () => ReadVector3(buff));
                    break;
                case SOLLAVODataType.SOLLAVO_ARRAY:
                    // The type byte of a nested container was already read above, which is why
                    // ReadArray and ReadObject start at the count.
                    data = ReadArray(buff);
                    break;
                case SOLLAVODataType.SOLLAVO_OBJECT:
                    data = ReadObject(buff);
                    break;
                default:
                    throw new SOLLAVOCodecError("Unknown data type: " + typeId);
            }

            // The wrapper keeps the raw id as read.
            return new SOLLAVODataWrapper(typeId, data);
        }

        private List<T> ReadCollection<T>(ByteBuffer buff, Func<T> read)
        {
            int count = ReadCount(buff);
            // The capacity is the count, which is at most 32767, so a corrupt count cannot request
            // a huge list.
            List<T> items = new List<T>(count);

            for (int i = 0; i < count; i++)
                items.Add(read());

            return items;
        }

        private int ReadCount(ByteBuffer buff)
        {
            // Counts from 32768 to 65535 on the wire read as negative int16 values and are
            // rejected below.
            short count = buff.GetInt16();

            if (count < 0)
                throw new SOLLAVOCodecError("Negative element count: " + count);

            return count;
        }

        private string ReadUtf(ByteBuffer buff, int lenSize)
        {
            int len;

            switch (lenSize)
            {
                case 1:
                    // 1-byte lengths read 0 to 255 and 2-byte lengths read 0 to 65535 as unsigned
                    // values, matching WriteUtf.
                    len = buff.Get();
                    break;
                case 2:
                    len = buff.GetUInt16();
                    break;
                default:
                    // An int32 length can be negative or larger than the data; ReadBytes catches
                    // both cases.
                    len = buff.GetInt32();
                    break;
            }

            return Encoding.UTF8.GetString(ReadBytes(buff, len));
        }

        /// <summary>
        /// ByteBuffer.Get(byte[]) does not fail on short input, so the length is checked first.
        /// </summary>
        private byte[] ReadBytes(ByteBuffer buff, int len)
        {
            // Checked before allocating, so a length such as 2000000000 in a short message fails
            // here rather than allocating that much memory.
            if (len < 0 || len > buff.Remaining())
                throw new SOLLAVOCodecError("Invalid data length: " + len + ", remaining: " + buff.Remaining());

            byte[] bytes = new byte[len];
            buff.Get(bytes);

            return bytes;
        }

        private SOLLAVOVector2 ReadVector2(ByteBuffer buff)
        {
            // C# evaluates arguments left to right, so the first float read becomes X.
            return new SOLLAVOVector2(buff.GetFloat(), buff.GetFloat());
        }

        private SOLLAVOVector3 ReadVector3(ByteBuffer buff)
        {
            return new SOLLAVOVector3(buff.GetFloat(), buff.GetFloat(), buff.GetFloat());
        }
    }
}
