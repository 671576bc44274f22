/*
 * Holds an ordered list of type-tagged values: each typed Add method wraps its value with a
 * SOLLAVODataType code and appends it, and each getter unwraps the element at an index with a cast
 * to the expected type. ToBinary hands the whole array to the shared serializer, and GetHexDump
 * formats those bytes, while Dump builds a text form element by element for GetDump. Indexes
 * follow insertion order, and removing an element shifts every later one down by one.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Zaltara.Client.Serialization;

namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// The index-keyed counterpart of SOLLAVOObject; it has no setter by index, only appends.
    /// </summary>
    public class SOLLAVOArray : ISFSArray
    {
        /// <summary>
        /// Each entry keeps its type code next to its value, and its position in the list is the
        /// element's index.
        /// </summary>
        private List<SOLLAVODataWrapper> dataHolder;

        /// <summary>
        /// Set once in the constructor to the shared default serializer and used only by ToBinary.
        /// </summary>
        private ISFSDataSerializer serializer;

        /// <summary>
        /// Returns the new array typed as the interface.
        /// </summary>
        public static ISFSArray NewInstance()
        {
            return new SOLLAVOArray();
        }

        public SOLLAVOArray()
        {
            dataHolder = new List<SOLLAVODataWrapper>();
            // Every instance shares the one default serializer instance.
            serializer = DefaultSOLLAVODataSerializer.Instance;
        }

        /// <summary>
        /// Each element is written as "(type) value" followed by a divider, like SOLLAVOObject.
        /// </summary>
        private string Dump()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(DefaultObjectDumpFormatter.TOKEN_INDENT_OPEN.ToString());

            foreach (SOLLAVODataWrapper wr in dataHolder)
            {
                // An INT element starts with "(int) ", the enum member's name in lower case,
                // followed by the formatted value.
                sb.Append("(" + ((SOLLAVODataType) wr.Type).ToString().ToLower() + ") ");
                sb.Append(DefaultObjectDumpFormatter.FormattedValue(wr));
                sb.Append(DefaultObjectDumpFormatter.TOKEN_DIVIDER);
            }

            string dmp = sb.ToString();

            // Remove last divider
            if (Size() > 0) dmp = dmp.Substring(0, dmp.Length - 1);

            dmp += DefaultObjectDumpFormatter.TOKEN_INDENT_CLOSE;

            return dmp;
        }

        /// <summary>
        /// Compares the stored values with Equals, so only simple values are found.
        /// </summary>
        public bool Contains(object obj)
        {
            foreach (SOLLAVODataWrapper wr in dataHolder)
            {
                // object.Equals compares boxed values by type and value, so Contains(5) finds a
                // stored int 5 but not a long 5L, and Contains(null) finds a NULL element.
                if (Equals(wr.Data, obj)) return true;
            }

            return false;
        }

        public object GetElementAt(int index)
        {
            // Returns the raw value, or null for a NULL element; a bad index throws from the list
            // indexer.
            return dataHolder[index].Data;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index out of bounds.
        /// </summary>
        public SOLLAVODataWrapper GetWrappedElementAt(int index)
        {
            return dataHolder[index];
        }

        public object RemoveElementAt(int index)
        {
            // Unlike GetElementAt, a bad index returns null instead of throwing, so null can mean
            // either a bad index or a removed NULL element.
            if (index < 0 || index >= dataHolder.Count) return null;

            SOLLAVODataWrapper wr = dataHolder[index];
            // Every later element moves down one index: removing index 1 of [a, b, c] leaves [a,
            // c], with c now at index 1.
            dataHolder.RemoveAt(index);

            return wr.Data;
        }

        public int Size()
        {
            // NULL elements are counted too.
            return dataHolder.Count;
        }

        public byte[] ToBinary()
        {
            return serializer.Array2Binary(this);
        }

        public string GetDump(bool format)
        {
            // With false, the Dump string is returned as built; with true, it goes through the
            // formatter's pretty printer.
            if (!format)
                return Dump();

            return DefaultObjectDumpFormatter.PrettyPrintDump(Dump());
        }

        public string GetDump()
        {
            // An empty array gives a fixed text instead of the formatted empty brackets.
            if (Size() == 0)
                return "[ Empty SOLLAVOArray ]";

            return GetDump(true);
        }

        public string GetHexDump()
        {
            // Serializes again through ToBinary on every call.
            return DefaultObjectDumpFormatter.HexDump(ToBinary());
        }

        public IEnumerator GetEnumerator()
        {
            return new SOLLAVOArrayEnumerator(dataHolder);
        }

        // ============================================================
        // Setters
        // ============================================================

        public void AddNull()
        {
            // Goes straight to the list because AddObject rejects null.
            dataHolder.Add(new SOLLAVODataWrapper(SOLLAVODataType.NULL, null));
        }

        public void AddBool(bool val)
        {
            AddObject(val, SOLLAVODataType.BOOL);
        }

        public void AddByte(byte val)
        {
            AddObject(val, SOLLAVODataType.BYTE);
        }

        public void AddShort(short val)
        {
            AddObject(val, SOLLAVODataType.SHORT);
        }

        public void AddInt(int val)
        {
            AddObject(val, SOLLAVODataType.INT);
        }

        public void AddLong(long val)
        {
            AddObject(val, SOLLAVODataType.LONG);
        }

        public void AddFloat(float val)
        {
            AddObject(val, SOLLAVODataType.FLOAT);
        }

        public void AddDouble(double val)
        {
            AddObject(val, SOLLAVODataType.DOUBLE);
        }

        public void AddShortString(string val)
        {
            AddObject(val, SOLLAVODataType.SHORT_STRING);
        }

        public void AddString(string val)
        {
            AddObject(val, SOLLAVODataType.STRING);
        }

        public void AddText(string val)
        {
            AddObject(val, SOLLAVODataType.TEXT);
        }

        public void AddVector2(SOLLAVOVector2 val)
        {
            AddObject(val, SOLLAVODataType.VECTOR2);
        }

        public void AddVector3(SOLLAVOVector3 val)
        {
            AddObject(val, SOLLAVODataType.VECTOR3);
        }

        /// <summary>
        /// Collections are stored as passed, and the getters cast back to ICollection, so any
        /// implementation, such as a List, reads back.
        /// </summary>
        public void AddBoolArray(ICollection<bool> val)
        {
            AddObject(val, SOLLAVODataType.BOOL_ARRAY);
        }

        public void AddByteArray(byte[] val)
        {
            AddObject(val, SOLLAVODataType.BYTE_ARRAY);
        }

        public void AddShortArray(ICollection<short> val)
        {
            AddObject(val, SOLLAVODataType.SHORT_ARRAY);
        }

        public void AddIntArray(ICollection<int> val)
        {
            AddObject(val, SOLLAVODataType.INT_ARRAY);
        }

        public void AddLongArray(ICollection<long> val)
        {
            AddObject(val, SOLLAVODataType.LONG_ARRAY);
        }

        public void AddFloatArray(ICollection<float> val)
        {
            AddObject(val, SOLLAVODataType.FLOAT_ARRAY);
        }

        public void AddDoubleArray(ICollection<double> val)
        {
            AddObject(val, SOLLAVODataType.DOUBLE_ARRAY);
        }

        public void AddShortStringArray(ICollection<string> val)
        {
            AddObject(val, SOLLAVODataType.SHORT_STRING_ARRAY);
        }

        public void AddStringArray(ICollection<string> val)
        {
            AddObject(val, SOLLAVODataType.STRING_ARRAY);
        }

        public void AddVector2Array(ICollection<SOLLAVOVector2> val)
        {
            AddObject(val, SOLLAVODataType.VECTOR2_ARRAY);
        }

        public void AddVector3Array(ICollection<SOLLAVOVector3> val)
        {
            AddObject(val, SOLLAVODataType.VECTOR3_ARRAY);
        }

        public void AddSOLLAVOArray(ISFSArray val)
        {
            AddObject(val, SOLLAVODataType.SOLLAVO_ARRAY);
        }

        public void AddSOLLAVOObject(ISFSObject val)
        {
            AddObject(val, SOLLAVODataType.SOLLAVO_OBJECT);
        }

        /// <summary>
        /// Appends the wrapper as given, with no null or type check, for example the FLOAT_ARRAY
        /// wrapper from Vec3D.ToArray.
        /// </summary>
        public void Add(SOLLAVODataWrapper val)
        {
            dataHolder.Add(val);
        }

        private void AddObject(object val, SOLLAVODataType type)
        {
            // Rejects null before anything is added, so the list is left unchanged; nulls go
            // through AddNull.
            if (val == null)
                throw new InvalidEnumArgumentException("SOLLAVOArray requires a non-null value. If you need to add a null use the AddNull() method.");

            // The type code is stored as an int, which IsNull and Dump compare and cast back.
            dataHolder.Add(new SOLLAVODataWrapper((int) type, val));
        }

        // ============================================================
        // Getters
        // ============================================================

        /// <summary>
        /// Unboxing needs the exact stored type, so a short read through GetInt throws
        /// InvalidCastException, as in SOLLAVOObject.
        /// </summary>
        private T GetValue<T>(int index)
        {
            // The index goes straight to the list indexer, so a bad one throws
            // ArgumentOutOfRangeException; reading a NULL element as a value type such as bool
            // throws NullReferenceException, while a reference type gives null.
            return (T) dataHolder[index].Data;
        }

        public bool IsNull(int index)
        {
            // Checks the type code, not the value, so it tells an AddNull element apart from the
            // others.
            return dataHolder[index].Type == (int) SOLLAVODataType.NULL;
        }

        public bool GetBool(int index)
        {
            return GetValue<bool>(index);
        }

        public byte GetByte(int index)
        {
            return GetValue<byte>(index);
        }

        public short GetShort(int index)
        {
            return GetValue<short>(index);
        }

        public int GetInt(int index)
        {
            return GetValue<int>(index);
        }

        public long GetLong(int index)
        {
            return GetValue<long>(index);
        }

        public float GetFloat(int index)
        {
            return GetValue<float>(index);
        }

        public double GetDouble(int index)
        {
            return GetValue<double>(index);
        }

        /// <summary>
        /// Short string, string and text are all stored as string, so any of the three getters
        /// reads any of them.
        /// </summary>
        public string GetShortString(int index)
        {
            return GetValue<string>(index);
        }

        public string GetString(int index)
        {
            return GetValue<string>(index);
        }

        public string GetText(int index)
        {
            return GetValue<string>(index);
        }

        public SOLLAVOVector2 GetVector2(int index)
        {
            return GetValue<SOLLAVOVector2>(index);
        }

        public SOLLAVOVector3 GetVector3(int index)
        {
            return GetValue<SOLLAVOVector3>(index);
        }

        public ICollection<bool> GetBoolArray(int index)
        {
            // The cast is to the interface, so a stored List<bool> or bool[] both read back.
            return GetValue<ICollection<bool>>(index);
        }

        public byte[] GetByteArray(int index)
        {
            // The stored value must be an actual byte[]; a List<byte> stored through Add with a
            // wrapper would throw InvalidCastException.
            return GetValue<byte[]>(index);
        }

        public ICollection<short> GetShortArray(int index)
        {
            return GetValue<ICollection<short>>(index);
        }

        public ICollection<int> GetIntArray(int index)
        {
            // An INT_ARRAY from Vec3D.ToArray is a List<int>, which this cast accepts.
            return GetValue<ICollection<int>>(index);
        }

        public ICollection<long> GetLongArray(int index)
        {
            return GetValue<ICollection<long>>(index);
        }

        public ICollection<float> GetFloatArray(int index)
        {
            return GetValue<ICollection<float>>(index);
        }

        public ICollection<double> GetDoubleArray(int index)
        {
            return GetValue<ICollection<double>>(index);
        }

        public ICollection<string> GetShortStringArray(int index)
        {
            return GetValue<ICollection<string>>(index);
        }

        public ICollection<string> GetStringArray(int index)
        {
            return GetValue<ICollection<string>>(index);
        }

        public ICollection<SOLLAVOVector2> GetVector2Array(int index)
        {
            return GetValue<ICollection<SOLLAVOVector2>>(index);
        }

        public ICollection<SOLLAVOVector3> GetVector3Array(int index)
        {
            return GetValue<ICollection<SOLLAVOVector3>>(index);
        }

        public ISFSArray GetSOLLAVOArray(int index)
        {
            return GetValue<ISFSArray>(index);
        }

        public ISFSObject GetSOLLAVOObject(int index)
        {
            return GetValue<ISFSObject>(index);
        }
    }
}
