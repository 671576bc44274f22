using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// Users are kept by id and by name. The user and spectator counts are the server's: they
    /// change through UserCount/SpectatorCount only, not when users are added or removed.
    /// </summary>
    public class SOLLAVORoom : BaseRoom
    {
        protected Dictionary<int, User> usersById = new Dictionary<int, User>();
        protected Dictionary<string, User> usersByName = new Dictionary<string, User>();
        protected Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();

        public SOLLAVORoom(int id, string name, string groupId)
        {
            Id = id;
            Name = name;
            GroupId = groupId;
            IsManaged = true;
        }

        /// <summary>
        /// Layout: [0] id INT, [1] name SHORT_STRING, [2] groupId SHORT_STRING, [3] isGame BOOL,
        /// [4] isHidden BOOL, [5] isPasswordProtected BOOL, [6] userCount SHORT, [7] maxUsers SHORT,
        /// [8] variables SOLLAVO_ARRAY of room variable arrays (see
        /// SOLLAVORoomVariable.FromSOLLAVOArray), [9] spectatorCount SHORT, [10] maxSpectators SHORT,
        /// [11] isAudioStreamingAllowed BOOL, [12] isMMO BOOL (true gives an MMORoom).
        /// All 13 elements are required.
        /// </summary>
        public static SOLLAVORoom FromSOLLAVOArray(ISFSArray sfsa)
        {
            int id = sfsa.GetInt(0);
            string name = sfsa.GetShortString(1);
            string groupId = sfsa.GetShortString(2);

            SOLLAVORoom room = sfsa.GetBool(12) ? new MMORoom(id, name, groupId) : new SOLLAVORoom(id, name, groupId);

            room.IsGame = sfsa.GetBool(3);
            room.IsHidden = sfsa.GetBool(4);
            room.IsPasswordProtected = sfsa.GetBool(5);
            room.UserCount = sfsa.GetShort(6);
            room.MaxUsers = sfsa.GetShort(7);

            ISFSArray vars = sfsa.GetSOLLAVOArray(8);
            for (int i = 0; i < vars.Size(); i++)
            {
                room.SetVariable(SOLLAVORoomVariable.FromSOLLAVOArray(vars.GetSOLLAVOArray(i)));
            }

            room.SpectatorCount = sfsa.GetShort(9);
            room.MaxSpectators = sfsa.GetShort(10);
            room.IsAudioStreamingAllowed = sfsa.GetBool(11);

            return room;
        }

        public override int Id { get; internal set; }

        public override string Name { get; internal set; }

        public override string GroupId { get; }

        public override bool IsJoined { get; internal set; }

        public override bool IsGame { get; internal set; }

        public override bool IsHidden { get; internal set; }

        public override bool IsPasswordProtected { get; internal set; }

        public override int UserCount { get; internal set; }

        public override int SpectatorCount { get; internal set; }

        public override int MaxUsers { get; internal set; }

        public override int MaxSpectators { get; internal set; }

        public override int Capacity
        {
            get { return MaxUsers + MaxSpectators; }
        }

        public override IList<User> UserList
        {
            get { return new List<User>(usersById.Values); }
        }

        public override IList<User> PlayerList
        {
            get { return new List<User>(usersById.Values.Where(u => u.IsPlayerInRoom(this))); }
        }

        public override IList<User> SpectatorList
        {
            get { return new List<User>(usersById.Values.Where(u => u.IsSpectatorInRoom(this))); }
        }

        public override IRoomManager RoomManager { get; internal set; }

        public override bool IsAudioStreamingAllowed { get; internal set; }

        /// <summary>
        /// True unless the room manager marks the room otherwise; an unmanaged room is dropped
        /// from the manager when the client leaves it.
        /// </summary>
        internal override bool IsManaged { get; set; }

        public override bool ContainsUser(User user)
        {
            return usersById.ContainsKey(user.Id);
        }

        public override User GetUserByName(string name)
        {
            return usersByName.TryGetValue(name, out User user) ? user : null;
        }

        public override User GetUserById(int id)
        {
            return usersById.TryGetValue(id, out User user) ? user : null;
        }

        public override bool ContainsVariable(string varName)
        {
            return variables.ContainsKey(varName);
        }

        public override RoomVariable GetVariable(string varName)
        {
            return variables.TryGetValue(varName, out RoomVariable var) ? var : null;
        }

        public override IList<RoomVariable> GetVariables()
        {
            return new List<RoomVariable>(variables.Values);
        }

        internal override void AddUser(User user)
        {
            usersById[user.Id] = user;
            usersByName[user.Name] = user;
        }

        /// <summary>
        /// The user's player id for this room goes with it.
        /// </summary>
        internal override void RemoveUser(User user)
        {
            usersById.Remove(user.Id);
            usersByName.Remove(user.Name);

            if (user is BaseUser baseUser)
            {
                baseUser.RemovePlayerId(this);
            }
        }

        /// <summary>
        /// A NULL variable deletes the variable of that name.
        /// </summary>
        internal override void SetVariable(RoomVariable var)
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

        internal override void SetVariables(IList<RoomVariable> variables)
        {
            foreach (RoomVariable var in variables)
            {
                SetVariable(var);
            }
        }

        public override string ToString()
        {
            return string.Format("[Room: {0}, Id: {1}, GroupId: {2}]", Name, Id, GroupId);
        }
    }
}
