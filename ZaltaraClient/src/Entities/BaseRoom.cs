using System.Collections.Generic;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// <seealso cref="Room"/> is the main class for representing rooms in ElneRenServer. Rooms are the environment
    /// where users can play games, chat or do whatever else.
    /// </summary>
    public abstract class BaseRoom : Room
    {
        // The room's id and name are not public: they can only be changed by the API internally
        public abstract int Id { get; internal set; }
        public abstract string Name { get; internal set; }
        public abstract string GroupId { get; }
        /// <summary>
        /// Membership, flags and counters have internal setters, so applications can read them but
        /// only the library updates them.
        /// </summary>
        public abstract bool IsJoined { get; internal set; }
        public abstract bool IsGame { get; internal set; }
        public abstract bool IsHidden { get; internal set; }
        public abstract bool IsPasswordProtected { get; internal set; }
        public abstract int UserCount { get; internal set; }
        public abstract int SpectatorCount { get; internal set; }
        public abstract int MaxUsers { get; internal set; }
        public abstract int MaxSpectators { get; internal set; }
        public abstract int Capacity { get; }
        public abstract IList<User> UserList { get; }
        public abstract IList<User> PlayerList { get; }
        public abstract IList<User> SpectatorList { get; }
        public abstract IRoomManager RoomManager { get; internal set; }
        /// <summary>
        /// StartAudioStreamRequest checks this flag and rejects streaming into a room where it is
        /// false.
        /// </summary>
        public abstract bool IsAudioStreamingAllowed { get; internal set; }
        public abstract bool ContainsUser(User user);
        public abstract User GetUserByName(string name);
        public abstract User GetUserById(int id);
        public abstract bool ContainsVariable(string varName);
        public abstract RoomVariable GetVariable(string varName);
        public abstract IList<RoomVariable> GetVariables();
        /// <summary>
        /// Both accessors are internal, so application code can neither read nor set this flag.
        /// </summary>
        internal abstract bool IsManaged { get; set; }
        /// <summary>
        /// Membership changes are internal. Applications observe them through UserList,
        /// ContainsUser and the lookup methods.
        /// </summary>
        internal abstract void AddUser(User user);
        internal abstract void RemoveUser(User user);
        internal abstract void SetVariable(RoomVariable var);
        internal abstract void SetVariables(IList<RoomVariable> variables);
    }
}
