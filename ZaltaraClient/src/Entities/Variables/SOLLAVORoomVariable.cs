using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
    public class SOLLAVORoomVariable : BaseVariable, RoomVariable
    {
        internal SOLLAVORoomVariable(string name, object value, VariableType type) : base(name, value, type)
        {
        }

        public SOLLAVORoomVariable(string name, object value) : base(name, value)
        {
        }

        public bool IsPrivate { get; set; }

        public bool IsPersistent { get; set; }

        internal override ISFSArray ToSOLLAVOArray()
        {
            ISFSArray array = base.ToSOLLAVOArray();
            array.AddBool(IsPrivate);
            array.AddBool(IsPersistent);
            return array;
        }

        /// <summary>
        /// Layout: [0] name SHORT_STRING, [1] VariableType BYTE, [2] value of that type (NULL for a
        /// NULL variable), [3] isPrivate BOOL, [4] isPersistent BOOL (both optional, false when
        /// absent).
        /// </summary>
        public static RoomVariable FromSOLLAVOArray(ISFSArray sfsa)
        {
            return new SOLLAVORoomVariable(sfsa.GetShortString(0), sfsa.GetWrappedElementAt(2).Data, (VariableType)sfsa.GetByte(1))
            {
                IsPrivate = sfsa.Size() > 3 && sfsa.GetBool(3),
                IsPersistent = sfsa.Size() > 4 && sfsa.GetBool(4)
            };
        }
    }
}
