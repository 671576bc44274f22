using System;
using System.Collections;
using System.Collections.Generic;

namespace Zaltara.Client.Entities.Data
{
    /// <summary>
    /// Values come from declaration order, starting with NULL = 0. Inserting or reordering a member
    /// shifts the number of every member after it.
    /// </summary>
    public enum SOLLAVODataType : int
    {
        /// <summary>
        /// NULL is 0, which is the enum default, so an unset SOLLAVODataType reads as NULL.
        /// </summary>
        NULL,
        BOOL,
        BYTE,
        SHORT,
        INT,
        LONG,
        FLOAT,
        DOUBLE,
        STRING,
        /// <summary>
        /// The array types run from BOOL_ARRAY = 9 to STRING_ARRAY = 16.
        /// </summary>
        BOOL_ARRAY,
        BYTE_ARRAY,
        SHORT_ARRAY,
        INT_ARRAY,
        LONG_ARRAY,
        FLOAT_ARRAY,
        DOUBLE_ARRAY,
        STRING_ARRAY,
        /// <summary>
        /// The nested containers are SOLLAVO_ARRAY = 17 and SOLLAVO_OBJECT = 18.
        /// </summary>
        SOLLAVO_ARRAY,
        SOLLAVO_OBJECT,
        /// <summary>
        /// SHORT_STRING, TEXT and SHORT_STRING_ARRAY come after the containers, at 19, 20 and 21,
        /// not next to STRING at 8.
        /// </summary>
        SHORT_STRING,
        TEXT,
        SHORT_STRING_ARRAY,

        /// <summary>
        /// VECTOR2 is 22 and VECTOR3 is 23. The numbering differs from VariableType, where VECTOR2
        /// is 11 and OBJECT is 9 while SOLLAVODataType 9 is BOOL_ARRAY. Map between the two enums by
        /// name, never by casting.
        /// </summary>
        VECTOR2,
        VECTOR3,

        /// <summary>
        /// VECTOR2_ARRAY is 24 and VECTOR3_ARRAY is 25. New members added here keep every earlier
        /// number intact.
        /// </summary>
        VECTOR2_ARRAY,
        VECTOR3_ARRAY
    }

    /// <summary>
    /// SOLLAVOArray is nestable Array type where you can aggregate numbers, strings, boolean as well as other objects like Strings, Arrays and SOLLAVOArray itself. Using this data class to send within an SOLLAVOObject data array, you can recreate Map structures i.e. Key/Value pair sequences. Useful also if you want to build Lists or Sets of items.
    /// </summary>
    public interface ISFSArray : IEnumerable
    {
        /// <summary>
        /// Check whether the SOLLAVOArray contains an element. 
        /// <para>
        /// Only simple types are currently supported: numbers, String and boolean. If the item is a primitive it gets wrapped into the corresponding class wrapper (e.g. int -> Integer) automatically.
        /// </para>
        /// </summary>
        bool Contains(object obj);

        /// <summary>
        /// Get an element inside the SOLLAVOArray. 
        /// <para>
        /// Warning: the object is returned with its java class, i.e. Boolean, String, etc. You will have to cast it to the right class before using it. Use this only for complex object types that are part of 
        /// our API, e.g. SOLLAVOArray, SOLLAVOObject.
        /// </para>
        /// </summary>
        object GetElementAt(int index);

        /// <summary>
        /// Retrieve the element situated a specific index 
        /// <para>
        /// Returns null if the index is out of bounds. If you expect null elements in the collection, use the method getWrappedElementAt() to access the element using a SOLLAVODataWrapper::<br />
        /// An exception is thrown if the index is out of boundaries
        /// </para>
        /// </summary>
        SOLLAVODataWrapper GetWrappedElementAt(int index);

        /// <summary>
        /// Remove an element at specific index. 
        /// <para>
        /// If the index is out of bounds nothing is removed and null is retrned. Null elements are properly handled by this method.
        /// </para>
        /// </summary>
        object RemoveElementAt(int index);

        /// <summary>
        /// Returns the number of elements in the SOLLAVOArray
        /// </summary>
        int Size();

        /// <summary>
        /// Convert the SOLLAVOArray into its byte[] array representation
        /// </summary>
        byte[] ToBinary();

        /// <summary>
        /// This overload of GetDump takes an explicit format flag.
        /// </summary>
        string GetDump(bool format);

        /// <summary>
        /// Get a String containing the SOLLAVOObject's structure, useful for logging 
        /// </summary>
        string GetDump();

        /// <summary>
        /// Get a String containing the SOLLAVOArray's raw data, useful for debugging
        /// </summary>
        string GetHexDump();

        // ============================================================
        // Setters
        // ============================================================

        /// <summary>
        /// Add a null object to the array
        /// </summary>
        void AddNull();

        /// <summary>
        /// Add a boolean value to the array 
        /// </summary>
        void AddBool(bool val);

        /// <summary>
        /// Add a byte value to the array. 
        /// </summary>
        /// <param name="val"></param>
        void AddByte(byte val);

        /// <summary>
        /// Add a short value to the array. 
        /// </summary>
        void AddShort(short val);

        /// <summary>
        /// Add an int value to the array
        /// </summary>
        void AddInt(int val);

        /// <summary>
        /// Add a long value to the array 
        /// </summary>
        void AddLong(long val);

        /// <summary>
        /// Add a float value to the array 
        /// </summary>
        void AddFloat(float val);

        /// <summary>
        /// Add a double value to the array. 
        /// </summary>
        void AddDouble(double val);


        /// <summary>
        /// Add a short string value to the array. 
        /// <para>
        /// The string can be up to 255 UTF-8 characters, the same rules used in IoBuffer.putString()  all apply here
        /// </para>
        /// <para>
        /// This method is ideal for strings that are often repeated as it apply an on-the-fly data compression. For example tokens like "GET", "POST", "Sec-WebSocket-Extensions" etc will be transparently compressed reducing the size of the string data.
        /// </para>
        /// </summary>
        void AddShortString(string val);


        /// <summary>
        /// Add a String value to the SOLLAVOArray 
        /// </summary>
        void AddString(string val);


        /// <summary>
        /// Add a Text value to the SOLLAVOObject
        /// <para>
        /// A Text value has no practical size limit like the String (with a maximum of 65k characters) and the ShortString (with a maximum of 255 characters)
        /// </para>
        /// </summary>
        void AddText(string val);

        /// <summary>
        /// Add a Vector2 value to the array
        /// </summary>
        void AddVector2(SOLLAVOVector2 val);

        /// <summary>
        /// Add a Vector3 value to the array
        /// </summary>
        void AddVector3(SOLLAVOVector3 val);


        /// <summary>
        /// Add a boolean array to the SOLLAVOArray
        /// </summary>
        void AddBoolArray(ICollection<bool> val);

        /// <summary>
        /// Add a byte[] array to the SOLLAVOArray
        /// </summary>
        void AddByteArray(byte[] val);

        /// <summary>
        /// Add a short array to the SOLLAVOArray
        /// </summary>
        void AddShortArray(ICollection<short> val);


        /// <summary>
        /// Add a int array to the SOLLAVOArray
        /// </summary>
        void AddIntArray(ICollection<int> val);

        /// <summary>
        /// Add a long array to the SOLLAVOArray
        /// </summary>
        void AddLongArray(ICollection<long> val);

        /// <summary>
        /// Add a float array to the SOLLAVOArray
        /// </summary>
        void AddFloatArray(ICollection<float> val);

        /// <summary>
        /// Add a double array to the SOLLAVOArray
        /// </summary>
        void AddDoubleArray(ICollection<double> val);

        /// <summary>
        /// Add a ShortString array to the SOLLAVOArray
        /// </summary>
        void AddShortStringArray(ICollection<string> val);

        /// <summary>
        /// Add a String array to the SOLLAVOArray
        /// </summary>
        void AddStringArray(ICollection<string> val);

        /// <summary>
        /// Add a Vector2 array to the SOLLAVOArray
        /// </summary>
        void AddVector2Array(ICollection<SOLLAVOVector2> val);

        /// <summary>
        /// Add a Vector3 array to the SOLLAVOArray
        /// </summary>
        void AddVector3Array(ICollection<SOLLAVOVector3> val);

        /// <summary>
        /// Add a nested SOLLAVOArray to the SOLLAVOArray
        /// </summary>
        void AddSOLLAVOArray(ISFSArray val);

        /// <summary>
        /// Add a nested SOLLAVOObject to the SOLLAVOArray
        /// </summary>
        void AddSOLLAVOObject(ISFSObject val);

        /// <summary>
        /// Add a wrapped value to the SOLLAVOArray
        /// </summary>
        void Add(SOLLAVODataWrapper val);

        // ============================================================
        // Getters
        // ============================================================

        /// <summary>
        /// Checks whether the element at the specified index is null
        /// </summary>
        bool IsNull(int index);

        /// <summary>
        /// Get the boolean value at the specified index
        /// </summary>
        bool GetBool(int index);

        /// <summary>
        /// Get the byte value at the specified index
        /// </summary>
        byte GetByte(int index);

        /// <summary>
        /// Get the short value at the specified index
        /// </summary>
        short GetShort(int index);

        /// <summary>
        /// Get the int value at the specified index
        /// </summary>
        int GetInt(int index);

        /// <summary>
        /// Get the long value at the specified index
        /// </summary>
        long GetLong(int index);

        /// <summary>
        /// Get the float value at the specified index
        /// </summary>
        float GetFloat(int index);

        /// <summary>
        /// Get the double value at the specified index
        /// </summary>
        double GetDouble(int index);

        /// <summary>
        /// Get the short string value at the specified index
        /// </summary>
        string GetShortString(int index);

        /// <summary>
        /// Get the String value at the specified index
        /// </summary>
        string GetString(int index);

        /// <summary>
        /// Get the Text value at the specified index
        /// </summary>
        string GetText(int index);

        /// <summary>
        /// Get the Vector2 value at the specified index
        /// </summary>
        SOLLAVOVector2 GetVector2(int index);

        /// <summary>
        /// Get the Vector3 value at the specified index
        /// </summary>
        SOLLAVOVector3 GetVector3(int index);

        /// <summary>
        /// Get the boolean array at the specified index
        /// </summary>
        ICollection<bool> GetBoolArray(int index);

        /// <summary>
        /// Get the byte[] array at the specified index
        /// </summary>
        byte[] GetByteArray(int index);

        /// <summary>
        /// Get the short array at the specified index
        /// </summary>
        ICollection<short> GetShortArray(int index);

        /// <summary>
        /// Get the int array at the specified index
        /// </summary>
        ICollection<int> GetIntArray(int index);

        /// <summary>
        /// Get the long array at the specified index
        /// </summary>
        ICollection<long> GetLongArray(int index);

        /// <summary>
        /// Get the float array at the specified index
        /// </summary>
        ICollection<float> GetFloatArray(int index);

        /// <summary>
        /// Get the double array at the specified index
        /// </summary>
        ICollection<double> GetDoubleArray(int index);

        /// <summary>
        /// Get the ShortString array at the specified index
        /// </summary>
        ICollection<string> GetShortStringArray(int index);

        /// <summary>
        /// Get the String array at the specified index
        /// </summary>
        ICollection<string> GetStringArray(int index);

        /// <summary>
        /// Get the Vector2 array at the specified index
        /// </summary>
        ICollection<SOLLAVOVector2> GetVector2Array(int index);

        /// <summary>
        /// Get the Vector3 array at the specified index
        /// </summary>
        ICollection<SOLLAVOVector3> GetVector3Array(int index);

        /// <summary>
        /// Get the nested SOLLAVOArray at the specified index
        /// </summary>
        ISFSArray GetSOLLAVOArray(int index);

        /// <summary>
        /// Get the nested SOLLAVOObject at the specified index
        /// </summary>
        ISFSObject GetSOLLAVOObject(int index);
    }
}
