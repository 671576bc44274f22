using System.Collections.Generic;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// <seealso cref="Buddy"/> is the main class for representing a buddy in the BuddyList.
    /// </summary>
    public abstract class BaseBuddy : Buddy
    {
        // The id is not publicly settable, set by internal classes only
        public abstract int Id { get; internal set; }
        public abstract string Name { get; }
        /// <summary>
        /// Only the library can change the blocked flag. Online, temp and state have no setter at
        /// all at this level.
        /// </summary>
        public abstract bool IsBlocked { get; internal set; }
        public abstract bool IsOnline { get; }
        public abstract bool IsTemp { get; }
        public abstract string State { get; }
        public abstract string Nickname { get; }
        public abstract string DisplayName { get; }
        /// <summary>
        /// The query methods are public, so application code can read buddy variables.
        /// </summary>
        public abstract bool ContainsVariable(string varName);
        public abstract BuddyVariable GetVariable(string varName);
        public abstract IList<BuddyVariable> GetVariables();
        public abstract IList<BuddyVariable> GetOfflineVariables();
        public abstract IList<BuddyVariable> GetOnlineVariables();

        /// <summary>
        /// The mutators are internal, so only the library can change buddy variables. Application
        /// code gets read access only.
        /// </summary>
        internal abstract void SetVariable(BuddyVariable var);
        internal abstract void SetVariables(IList<BuddyVariable> variables);
        internal abstract void RemoveVariable(string varName);
        internal abstract void ClearVolatileVariables();
    }
}
