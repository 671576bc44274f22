namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// Represents a type of SOLLAVO variable
    /// </summary>
    public enum VariableType : int
    {
        NULL,
        BOOL,
        BYTE,
        SHORT,
        INT,
        LONG,
        FLOAT,
        DOUBLE,
        STRING,

        // From now on we use SOLLAVOArray & SOLLAVOObject as complex types
        OBJECT,
        ARRAY,

        /// <summary>
        /// VECTOR2 is 11 here, not 22 as in SOLLAVODataType.
        /// </summary>
        VECTOR2,
        VECTOR3
    }
}
