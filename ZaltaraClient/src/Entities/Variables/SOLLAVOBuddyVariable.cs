using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Variables
{
    public class SOLLAVOBuddyVariable : BaseVariable, BuddyVariable
    {
        /// <summary>
        /// The type is worked out from the value. The variable is an online one unless IsOffline is set.
        /// </summary>
        public SOLLAVOBuddyVariable(string name, object value) : base(name, value)
        {
        }

        internal SOLLAVOBuddyVariable(string name, object value, VariableType type) : base(name, value, type)
        {
        }

        /// <summary>
        /// Offline variables are kept when the buddy leaves the server; the others are volatile.
        /// </summary>
        public bool IsOffline { get; set; }

        internal override ISFSArray ToSOLLAVOArray()
        {
            ISFSArray array = base.ToSOLLAVOArray();
            array.AddBool(IsOffline);
            return array;
        }

        /// <summary>
        /// Layout: [0] name SHORT_STRING, [1] VariableType BYTE, [2] value of that type (NULL for a
        /// NULL variable), [3] isOffline BOOL (optional, false when absent).
        /// </summary>
        public static BuddyVariable FromSOLLAVOArray(ISFSArray sfsa)
        {
            return new SOLLAVOBuddyVariable(sfsa.GetShortString(0), sfsa.GetWrappedElementAt(2).Data, (VariableType)sfsa.GetByte(1))
            {
                IsOffline = sfsa.Size() > 3 && sfsa.GetBool(3)
            };
        }
    }
}
