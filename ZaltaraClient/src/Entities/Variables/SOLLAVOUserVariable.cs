using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
    public class SOLLAVOUserVariable : BaseVariable, UserVariable
    {
        internal SOLLAVOUserVariable(string name, object value, VariableType type) : base(name, value, type)
        {
        }

        public SOLLAVOUserVariable(string name, object value) : base(name, value)
        {
        }

        public bool IsPrivate { get; set; }

        internal override ISFSArray ToSOLLAVOArray()
        {
            ISFSArray array = base.ToSOLLAVOArray();
            array.AddBool(IsPrivate);
            return array;
        }

        /// <summary>
        /// Layout: [0] name SHORT_STRING, [1] VariableType BYTE, [2] value of that type (NULL for a
        /// NULL variable), [3] isPrivate BOOL (optional, false when absent).
        /// </summary>
        public static UserVariable FromSOLLAVOArray(ISFSArray sfsa)
        {
            return new SOLLAVOUserVariable(sfsa.GetShortString(0), sfsa.GetWrappedElementAt(2).Data, (VariableType)sfsa.GetByte(1))
            {
                IsPrivate = sfsa.Size() > 3 && sfsa.GetBool(3)
            };
        }
    }
}
