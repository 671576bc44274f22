using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// MMOItem variables are set by the server only, so the class has no public constructor.
    /// </summary>
    public class MMOItemVariable : BaseVariable, IMMOItemVariable
    {
        internal MMOItemVariable(string name, object value, VariableType type) : base(name, value, type)
        {
        }

        /// <summary>
        /// Layout: [0] name SHORT_STRING, [1] VariableType BYTE, [2] value of that type
        /// (BOOL, BYTE, SHORT, INT, LONG, FLOAT, DOUBLE, STRING/SHORT_STRING/TEXT, SOLLAVO_OBJECT,
        /// SOLLAVO_ARRAY, VECTOR2, VECTOR3, or NULL for a NULL variable). No flags follow.
        /// </summary>
        public static IMMOItemVariable FromSOLLAVOArray(ISFSArray sfsa)
        {
            return new MMOItemVariable(sfsa.GetShortString(0), sfsa.GetWrappedElementAt(2).Data, (VariableType)sfsa.GetByte(1));
        }
    }
}
