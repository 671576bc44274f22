/*
 * Declares a string-keyed container of typed values: each Put method stores a value under a key
 * with its data type, the matching Get method reads it back, and ToBinary, GetDump and GetHexDump
 * render the whole content as bytes or text.
 */
using System.Collections.Generic;

namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// The string-keyed data object; SOLLAVOObject is its implementation and ISFSArray its
    /// index-keyed twin.
    /// </summary>
    public interface ISFSObject
    {
        /// <summary>
        /// Returns the entry as a wrapper holding its type code and value, the same form that Put
        /// accepts back.
        /// </summary>
        SOLLAVODataWrapper GetData(string key);
        bool IsNull(string key);
        /// <summary>
        /// Scalar getters here return nullable types, while SOLLAVOArray's index getters return
        /// plain values.
        /// </summary>
        bool? GetBool(string key);
        byte? GetByte(string key);
        short? GetShort(string key);
        int? GetInt(string key);
        long? GetLong(string key);
        float? GetFloat(string key);
        double? GetDouble(string key);
        /// <summary>
        /// Short string, string and text are three data types that share the .NET string type.
        /// </summary>
        string GetShortString(string key);
        string GetString(string key);
        string GetText(string key);
        SOLLAVOVector2 GetVector2(string key);
        SOLLAVOVector3 GetVector3(string key);
        ICollection<bool> GetBoolArray(string key);
        byte[] GetByteArray(string key);
        ICollection<short> GetShortArray(string key);
        ICollection<int> GetIntArray(string key);
        ICollection<long> GetLongArray(string key);
        ICollection<float> GetFloatArray(string key);
        ICollection<double> GetDoubleArray(string key);
        ICollection<string> GetShortStringArray(string key);
        ICollection<string> GetStringArray(string key);
        ICollection<SOLLAVOVector2> GetVector2Array(string key);
        ICollection<SOLLAVOVector3> GetVector3Array(string key);
        ISFSArray GetSOLLAVOArray(string key);
        ISFSObject GetSOLLAVOObject(string key);
        void PutNull(string key);
        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutShort(string key, short val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutShortString(string key, string val);
        void PutString(string key, string val);
        void PutText(string key, string val);
        void PutVector2(string key, SOLLAVOVector2 val);
        void PutVector3(string key, SOLLAVOVector3 val);
        void PutBoolArray(string key, ICollection<bool> val);
        void PutByteArray(string key, byte[] val);
        void PutShortArray(string key, ICollection<short> val);
        void PutIntArray(string key, ICollection<int> val);
        void PutLongArray(string key, ICollection<long> val);
        void PutFloatArray(string key, ICollection<float> val);
        void PutDoubleArray(string key, ICollection<double> val);
        void PutShortStringArray(string key, ICollection<string> val);
        void PutStringArray(string key, ICollection<string> val);
        void PutVector2Array(string key, ICollection<SOLLAVOVector2> val);
        void PutVector3Array(string key, ICollection<SOLLAVOVector3> val);
        void PutSOLLAVOArray(string key, ISFSArray val);
        void PutSOLLAVOObject(string key, ISFSObject val);
        /// <summary>
        /// Stores a prebuilt wrapper, such as the one Vec3D.ToArray returns, and keeps its type
        /// code.
        /// </summary>
        void Put(string key, SOLLAVODataWrapper val);
        bool ContainsKey(string key);
        /// <summary>
        /// In SOLLAVOArray, format true passes the dump through
        /// DefaultObjectDumpFormatter.PrettyPrintDump, and false returns it as built.
        /// </summary>
        string GetDump(bool format);
        string GetDump();
        /// <summary>
        /// In SOLLAVOArray this is the hex text of the ToBinary bytes.
        /// </summary>
        string GetHexDump();
        ICollection<string> GetKeys();
        /// <summary>
        /// RemoveElement and ContainsKey work by key, and Size counts the entries.
        /// </summary>
        void RemoveElement(string key);
        int Size();
        byte[] ToBinary();
    }
}
