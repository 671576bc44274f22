/*
 * A string-keyed map of typed values, each stored as a wrapper that holds a protocol type code
 * beside the raw value. The typed Put methods and Put go through PutObj, which checks the key and
 * value and tags the entry with its type; PutNull writes its entry directly. Getters read the raw
 * value back and cast it, so reading a key with a getter that does not match how it was stored
 * throws InvalidCastException. Binary conversion goes through the default serializer, and the text
 * dumps go through the dump formatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Zaltara.Client.Serialization;
using Zaltara.Client.Util;

namespace Zaltara.Client.Entities.Data
{
    public class SOLLAVOObject : ISFSObject
    {
        /// <summary>
        /// A Dictionary overwrites on assignment, so putting an existing key replaces the old entry
        /// together with its type code.
        /// </summary>
        private Dictionary<string, SOLLAVODataWrapper> dataHolder;

        /// <summary>
        /// Read only by ToBinary; the constructor sets it to the shared default instance, the same
        /// one the static factory methods use.
        /// </summary>
        private ISFSDataSerializer serializer;

        /// <summary>
        /// Returns null if the serializer yields an ISFSObject that is not an SOLLAVOObject.
        /// </summary>
        public static SOLLAVOObject NewFromBinaryData(ByteBuffer buff)
        {
            return DefaultSOLLAVODataSerializer.Instance.Binary2Object(buff) as SOLLAVOObject;
        }

        public static SOLLAVOObject NewFromBinaryData(byte[] bytes)
        {
            return DefaultSOLLAVODataSerializer.Instance.Binary2Object(bytes) as SOLLAVOObject;
        }

        public static SOLLAVOObject NewInstance()
        {
            return new SOLLAVOObject();
        }

        public SOLLAVOObject()
        {
            dataHolder = new Dictionary<string, SOLLAVODataWrapper>();
            serializer = DefaultSOLLAVODataSerializer.Instance;
        }

        /// <summary>
        /// Builds a one-line form: the open token, then for each entry "(type) key: value" followed
        /// by a divider, then the close token. The type is the SOLLAVODataType name in lower case,
        /// for example "(int) score: 5".
        /// </summary>
        private string Dump()
        {
            StringBuilder sb = new System.Text.StringBuilder();

            // Open tag
            sb.Append(DefaultObjectDumpFormatter.TOKEN_INDENT_OPEN.ToString());

            foreach (KeyValuePair<string, SOLLAVODataWrapper> e in dataHolder)
            {
                SOLLAVODataWrapper wr = e.Value;
                string key = e.Key;
                sb.Append("(" + ((SOLLAVODataType) wr.Type).ToString().ToLower() + ") " + key + ": ");
                sb.Append(DefaultObjectDumpFormatter.FormattedValue(wr));
                sb.Append(DefaultObjectDumpFormatter.TOKEN_DIVIDER);
            }

            // The trailing divider after the last entry is cut by dropping exactly one character;
            // with no entries nothing was appended, so nothing is cut.
            string dmp = sb.ToString();

            // Remove last divider
            if (Size() > 0) dmp = dmp.Substring(0, dmp.Length - 1);

            dmp += DefaultObjectDumpFormatter.TOKEN_INDENT_CLOSE;

            return dmp;
        }

        /// <summary>
        /// Returns null when the key is absent, otherwise unboxes the stored value as T. Unboxing
        /// needs the boxed type to be exactly T, so an int stored with PutInt and read with GetLong
        /// throws InvalidCastException instead of widening. An entry from PutNull holds null data,
        /// and unboxing null to T throws NullReferenceException.
        /// </summary>
        private T? GetValue<T>(string key) where T : struct
        {
            if (dataHolder.TryGetValue(key, out var obj)) return (T) obj.Data;

            return null;
        }

        /// <summary>
        /// Unlike the typed getters, this indexes the dictionary directly, so a missing key throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public SOLLAVODataWrapper GetData(string key)
        {
            return dataHolder[key];
        }

        /// <summary>
        /// An absent key counts as not null; only an entry stored with the NULL type code returns
        /// true.
        /// </summary>
        public bool IsNull(string key)
        {
            if (!ContainsKey(key)) return false;

            return dataHolder[key].Type == (int) SOLLAVODataType.NULL;
        }

        public bool? GetBool(string key)
        {
            return GetValue<bool>(key);
        }

        public byte? GetByte(string key)
        {
            return GetValue<byte>(key);
        }

        public short? GetShort(string key)
        {
            return GetValue<short>(key);
        }

        public int? GetInt(string key)
        {
            return GetValue<int>(key);
        }

        public long? GetLong(string key)
        {
            return GetValue<long>(key);
        }

        public float? GetFloat(string key)
        {
            return GetValue<float>(key);
        }

        public double? GetDouble(string key)
        {
            return GetValue<double>(key);
        }

        /// <summary>
        /// Short strings, strings and text share one lookup, and the type code is never checked, so
        /// a string stored through any of the three string Put methods can be read through any of
        /// these getters.
        /// </summary>
        public string GetShortString(string key)
        {
            return GetString(key);
        }

        public string GetString(string key)
        {
            // An absent key gives null, and so does an entry from PutNull, because its data is
            // null and a reference cast of null succeeds.
            if (!dataHolder.ContainsKey(key)) return null;

            return (string) dataHolder[key].Data;
        }

        public string GetText(string key)
        {
            return GetString(key);
        }

        public SOLLAVOVector2 GetVector2(string key)
        {
            if (!dataHolder.ContainsKey(key)) return null;

            return (SOLLAVOVector2) dataHolder[key].Data;
        }

        public SOLLAVOVector3 GetVector3(string key)
        {
            if (!dataHolder.ContainsKey(key)) return null;

            return (SOLLAVOVector3) dataHolder[key].Data;
        }

        /// <summary>
        /// Shared by the collection getters. It returns null for a missing key and otherwise
        /// returns the stored object itself, so changes made through the result show in this
        /// object. The stored value must implement the non-generic ICollection, and the typed
        /// getters then cast it to the requested ICollection&lt;T&gt;; either cast throws
        /// InvalidCastException on a mismatch.
        /// </summary>
        private ICollection GetArray(string key)
        {
            if (!dataHolder.ContainsKey(key)) return null;

            return (ICollection) dataHolder[key].Data;
        }

        public ICollection<bool> GetBoolArray(string key)
        {
            return (ICollection<bool>) GetArray(key);
        }

        /// <summary>
        /// Byte arrays bypass GetArray and must have been stored as an actual byte[].
        /// </summary>
        public byte[] GetByteArray(string key)
        {
            if (!dataHolder.ContainsKey(key)) return null;

            return (byte[]) dataHolder[key].Data;
        }

        public ICollection<short> GetShortArray(string key)
        {
            return (ICollection<short>) GetArray(key);
        }

        public ICollection<int> GetIntArray(string key)
        {
            return (ICollection<int>) GetArray(key);
        }

        public ICollection<long> GetLongArray(string key)
        {
            return (ICollection<long>) GetArray(key);
        }

        public ICollection<float> GetFloatArray(string key)
        {
            return (ICollection<float>) GetArray(key);
        }

        public ICollection<double> GetDoubleArray(string key)
        {
            return (ICollection<double>) GetArray(key);
        }

        public ICollection<string> GetShortStringArray(string key)
        {
            return (ICollection<string>) GetArray(key);
        }

        public ICollection<string> GetStringArray(string key)
        {
            return (ICollection<string>) GetArray(key);
        }

        public ICollection<SOLLAVOVector2> GetVector2Array(string key)
        {
            return (ICollection<SOLLAVOVector2>) GetArray(key);
        }

        public ICollection<SOLLAVOVector3> GetVector3Array(string key)
        {
            return (ICollection<SOLLAVOVector3>) GetArray(key);
        }

        /// <summary>
        /// Nested arrays and objects are returned by reference, so edits to the result also change
        /// the entry held here.
        /// </summary>
        public ISFSArray GetSOLLAVOArray(string key)
        {
            if (!dataHolder.ContainsKey(key)) return null;

            return (ISFSArray) dataHolder[key].Data;
        }

        public ISFSObject GetSOLLAVOObject(string key)
        {
            if (!dataHolder.ContainsKey(key)) return null;

            return (ISFSObject) dataHolder[key].Data;
        }

        /// <summary>
        /// Writes the wrapper directly instead of calling PutObj, whose value check would reject
        /// null. The key checks in PutObj are skipped as well, so the 255-character key limit does
        /// not apply on this path.
        /// </summary>
        public void PutNull(string key)
        {
            dataHolder[key] = new SOLLAVODataWrapper(SOLLAVODataType.NULL, null);
        }

        public void PutBool(string key, bool val)
        {
            PutObj(key, val, SOLLAVODataType.BOOL);
        }

        public void PutByte(string key, byte val)
        {
            PutObj(key, val, SOLLAVODataType.BYTE);
        }

        public void PutShort(string key, short val)
        {
            PutObj(key, val, SOLLAVODataType.SHORT);
        }

        public void PutInt(string key, int val)
        {
            PutObj(key, val, SOLLAVODataType.INT);
        }

        public void PutLong(string key, long val)
        {
            PutObj(key, val, SOLLAVODataType.LONG);
        }

        public void PutFloat(string key, float val)
        {
            PutObj(key, val, SOLLAVODataType.FLOAT);
        }

        public void PutDouble(string key, double val)
        {
            PutObj(key, val, SOLLAVODataType.DOUBLE);
        }

        public void PutShortString(string key, string val)
        {
            PutObj(key, val, SOLLAVODataType.SHORT_STRING);
        }

        public void PutString(string key, string val)
        {
            PutObj(key, val, SOLLAVODataType.STRING);
        }

        public void PutText(string key, string val)
        {
            PutObj(key, val, SOLLAVODataType.TEXT);
        }

        public void PutVector2(string key, SOLLAVOVector2 val)
        {
            PutObj(key, val, SOLLAVODataType.VECTOR2);
        }

        public void PutVector3(string key, SOLLAVOVector3 val)
        {
            PutObj(key, val, SOLLAVODataType.VECTOR3);
        }

        public void PutBoolArray(string key, ICollection<bool> val)
        {
            PutObj(key, val, SOLLAVODataType.BOOL_ARRAY);
        }

        public void PutByteArray(string key, byte[] val)
        {
            PutObj(key, val, SOLLAVODataType.BYTE_ARRAY);
        }

        public void PutShortArray(string key, ICollection<short> val)
        {
            PutObj(key, val, SOLLAVODataType.SHORT_ARRAY);
        }

        public void PutIntArray(string key, ICollection<int> val)
        {
            PutObj(key, val, SOLLAVODataType.INT_ARRAY);
        }

        public void PutLongArray(string key, ICollection<long> val)
        {
            PutObj(key, val, SOLLAVODataType.LONG_ARRAY);
        }

        public void PutFloatArray(string key, ICollection<float> val)
        {
            PutObj(key, val, SOLLAVODataType.FLOAT_ARRAY);
        }

        public void PutDoubleArray(string key, ICollection<double> val)
        {
            PutObj(key, val, SOLLAVODataType.DOUBLE_ARRAY);
        }

        public void PutShortStringArray(string key, ICollection<string> val)
        {
            PutObj(key, val, SOLLAVODataType.SHORT_STRING_ARRAY);
        }

        public void PutStringArray(string key, ICollection<string> val)
        {
            PutObj(key, val, SOLLAVODataType.STRING_ARRAY);
        }

        public void PutVector2Array(string key, ICollection<SOLLAVOVector2> val)
        {
            PutObj(key, val, SOLLAVODataType.VECTOR2_ARRAY);
        }

        public void PutVector3Array(string key, ICollection<SOLLAVOVector3> val)
        {
            PutObj(key, val, SOLLAVODataType.VECTOR3_ARRAY);
        }

        public void PutSOLLAVOArray(string key, ISFSArray val)
        {
            PutObj(key, val, SOLLAVODataType.SOLLAVO_ARRAY);
        }

        public void PutSOLLAVOObject(string key, ISFSObject val)
        {
            PutObj(key, val, SOLLAVODataType.SOLLAVO_OBJECT);
        }

        /// <summary>
        /// No type is passed because PutObj stores a wrapper as it is, keeping the type code the
        /// caller put in it; the null type is never read on that branch.
        /// </summary>
        public void Put(string key, SOLLAVODataWrapper val)
        {
            PutObj(key, val, null);
        }

        /// <summary>
        /// A null key, a key longer than 255 characters or a null value throws
        /// InvalidEnumArgumentException. A key of exactly 255 characters is accepted.
        /// </summary>
        private void PutObj(string key, object value, SOLLAVODataType? type)
        {
            // Input checks
            if (key == null)
                throw new InvalidEnumArgumentException("SOLLAVOObject requires a non-null key for a 'put' operation");

            if (key.Length > 255)
                throw new InvalidEnumArgumentException("SOLLAVOObject keys must not exceed 255 characters");

            if (value == null)
                throw new InvalidEnumArgumentException("SOLLAVOObject requires a non-null value for key: '" + key +
                                                       "'. If you need to add a null use the PutNull() method.");

            // Any other value is wrapped with the caller's type code, which must be non-null on
            // this branch; every typed Put method passes one.
            if (value is SOLLAVODataWrapper)
                dataHolder[key] = (SOLLAVODataWrapper) value;
            else
                dataHolder[key] = new SOLLAVODataWrapper((int) type.Value, value);
        }

        public bool ContainsKey(string key)
        {
            return dataHolder.ContainsKey(key);
        }

        /// <summary>
        /// With format false this returns the single-line Dump; otherwise the formatter lays that
        /// string out for reading. Unlike the parameterless overload, an empty object still
        /// produces the open and close tokens.
        /// </summary>
        public string GetDump(bool format)
        {
            if (!format)
                return Dump();

            return DefaultObjectDumpFormatter.PrettyPrintDump(Dump());
        }

        public string GetDump()
        {
            // An empty object gets a fixed placeholder instead of a formatted pair of empty
            // tokens.
            if (Size() == 0)
                return "[ Empty SOLLAVOObject ]";

            return GetDump(true);
        }

        /// <summary>
        /// Each call serializes the whole object first, so a hex dump costs a full binary
        /// conversion.
        /// </summary>
        public string GetHexDump()
        {
            return DefaultObjectDumpFormatter.HexDump(ToBinary());
        }

        public ICollection<string> GetKeys()
        {
            // This is the dictionary's live key collection: it reflects later puts and removals,
            // and changing the object while enumerating it throws InvalidOperationException.
            return dataHolder.Keys;
        }

        public void RemoveElement(string key)
        {
            // Removing a key that is not present does nothing.
            dataHolder.Remove(key);
        }

        public int Size()
        {
            return dataHolder.Count;
        }

        public byte[] ToBinary()
        {
            return serializer.Object2Binary(this);
        }
    }
}
