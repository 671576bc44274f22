using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// Online state, state and nickname are read from the reserved buddy variables
    /// (<see cref="ReservedBuddyVariables"/>).
    /// </summary>
    public class SOLLAVOBuddy : BaseBuddy
    {
        protected string name;
        protected bool isTemp;
        protected Dictionary<string, BuddyVariable> variables = new Dictionary<string, BuddyVariable>();

        public SOLLAVOBuddy(int id, string name, bool isBlocked, bool isTemp)
        {
            Id = id;
            this.name = name;
            IsBlocked = isBlocked;
            this.isTemp = isTemp;
        }

        /// <summary>
        /// Layout: [0] id INT, [1] name SHORT_STRING, [2] isBlocked BOOL, [3] variables
        /// SOLLAVO_ARRAY of buddy variable arrays (see SOLLAVOBuddyVariable.FromSOLLAVOArray),
        /// [4] isTemp BOOL. All 5 elements are required.
        /// </summary>
        public static SOLLAVOBuddy FromSOLLAVOArray(ISFSArray sfsa)
        {
            SOLLAVOBuddy buddy = new SOLLAVOBuddy(sfsa.GetInt(0), sfsa.GetShortString(1), sfsa.GetBool(2), sfsa.GetBool(4));

            ISFSArray vars = sfsa.GetSOLLAVOArray(3);
            for (int i = 0; i < vars.Size(); i++)
            {
                buddy.SetVariable(SOLLAVOBuddyVariable.FromSOLLAVOArray(vars.GetSOLLAVOArray(i)));
            }

            return buddy;
        }

        public override int Id { get; internal set; }

        public override string Name
        {
            get { return name; }
        }

        public override bool IsBlocked { get; internal set; }

        /// <summary>
        /// True only while the BV_ONLINE variable holds true.
        /// </summary>
        public override bool IsOnline
        {
            get
            {
                BuddyVariable var = GetVariable(ReservedBuddyVariables.BV_ONLINE);
                return var != null && var.BoolValue == true;
            }
        }

        public override bool IsTemp
        {
            get { return isTemp; }
        }

        public override string State
        {
            get { return GetVariable(ReservedBuddyVariables.BV_STATE)?.StringValue; }
        }

        public override string Nickname
        {
            get { return GetVariable(ReservedBuddyVariables.BV_NICKNAME)?.StringValue; }
        }

        /// <summary>
        /// The nickname when there is one, otherwise the name.
        /// </summary>
        public override string DisplayName
        {
            get { return string.IsNullOrEmpty(Nickname) ? name : Nickname; }
        }

        public override bool ContainsVariable(string varName)
        {
            return variables.ContainsKey(varName);
        }

        public override BuddyVariable GetVariable(string varName)
        {
            return variables.TryGetValue(varName, out BuddyVariable var) ? var : null;
        }

        public override IList<BuddyVariable> GetVariables()
        {
            return new List<BuddyVariable>(variables.Values);
        }

        public override IList<BuddyVariable> GetOfflineVariables()
        {
            return variables.Values.Where(v => v.IsOffline).ToList();
        }

        public override IList<BuddyVariable> GetOnlineVariables()
        {
            return variables.Values.Where(v => !v.IsOffline).ToList();
        }

        /// <summary>
        /// A NULL variable deletes the variable of that name.
        /// </summary>
        internal override void SetVariable(BuddyVariable var)
        {
            if (var.IsNull)
            {
                variables.Remove(var.Name);
            }
            else
            {
                variables[var.Name] = var;
            }
        }

        internal override void SetVariables(IList<BuddyVariable> variables)
        {
            foreach (BuddyVariable var in variables)
            {
                SetVariable(var);
            }
        }

        internal override void RemoveVariable(string varName)
        {
            variables.Remove(varName);
        }

        /// <summary>
        /// Removes the online (volatile) variables and keeps the offline ones.
        /// </summary>
        internal override void ClearVolatileVariables()
        {
            foreach (BuddyVariable var in GetOnlineVariables())
            {
                variables.Remove(var.Name);
            }
        }
    }
}
