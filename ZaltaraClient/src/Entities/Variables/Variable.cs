using System;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// This interface represents an SOLLAVO variable.
    /// </summary>
    public interface Variable
    {
        /// <summary>
        /// a string representing the name of the variable
        /// </summary>
        public string Name
        {
            get;
        }

        /// <summary>
        /// Type of this variable. If the value is null the variable type should be NULL
        /// </summary>
        public VariableType? Type
        {
            // This is nullable even though null values are documented as type NULL, so handle both
            // a null Type and VariableType.NULL.
            get;
        }

        /// <summary>
        ///  The raw value of the variable
        /// </summary>
        public object Value
        {
            // Returned as object, so value types come back boxed. The typed getters below avoid
            // the cast.
            get;
        }

        /// <summary>
        /// The value as bool or null if variable type is not a bool
        /// </summary>
        public bool? BoolValue
        {
            // The typed getters return null on a type mismatch instead of converting. For example,
            // an INT variable holding 5 gives null from LongValue and 5 from IntValue.
            get;
        }

        /// <summary>
        /// The value as byte or null if variable type is not a byte
        /// </summary>
        public byte? ByteValue
        {
            get;
        }

        /// <summary>
        /// The value as short or null if variable type is not a short
        /// </summary>
        public short? ShortValue
        {
            get;
        }

        /// <summary>
        /// The value as int or null if variable type is not a int
        /// </summary>
        public int? IntValue
        {
            get;
        }

        /// <summary>
        /// The value as long or null if variable type is not a long
        /// </summary>
        public long? LongValue
        {
            get;
        }

        /// <summary>
        /// The value as float or null if variable type is not a float
        /// </summary>
        public float? FloatValue
        {
            get;
        }

        /// <summary>
        /// The value as double or null if variable type is not a double
        /// </summary>
        public double? DoubleValue
        {
            get;
        }

        /// <summary>
        /// The value as string or null if variable type is not a string
        /// </summary>
        public string StringValue
        {
            get;
        }

        /// <summary>
        /// The SOLLAVOObject or null if variable type is not a SOLLAVOObject
        /// </summary>
        public ISFSObject SOLLAVOObjectValue
        {
            get;
        }

        /// <summary>
        /// The SOLLAVOArray or null if variable type is not a SOLLAVOArray
        /// </summary>
        public ISFSArray SOLLAVOArrayValue
        {
            get;
        }

        /// <summary>
        /// The SOLLAVOVector2 or null if variable type is not of the right type
        /// </summary>
        public SOLLAVOVector2 Vector2Value
        {
            get;
        }

        /// <summary>
        /// The SOLLAVOVector3 or null if variable type is not of the right type
        /// </summary>
        public SOLLAVOVector3 Vector3Value
        {
            get;
        }

        /// <summary>
        /// Returns true if the variable has no value and the variable type is null
        /// </summary>
        public bool IsNull
        {
            get;
        }
    }
}
