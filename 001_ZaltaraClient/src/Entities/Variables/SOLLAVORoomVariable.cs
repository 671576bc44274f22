using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
    public class SOLLAVORoomVariable : BaseVariable, RoomVariable
    {
        internal SOLLAVORoomVariable(string name, object value, VariableType type) : base(name, value, type)
        {
        }

        public bool IsPrivate { get; internal set; }

        public bool IsPersistent { get; internal set; }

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
