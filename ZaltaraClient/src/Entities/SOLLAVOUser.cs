using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// Player ids are kept per room id. A player id above 0 makes the user a player in that room,
    /// -1 a spectator, and 0 (also the value for an unknown room) neither.
    /// </summary>
    public class SOLLAVOUser : BaseUser
    {
        protected int id;
        protected string name;
        protected bool isItMe;
        protected int lastPlayerRoomId = -1;
        protected Dictionary<int, int> playerIdByRoomId = new Dictionary<int, int>();
        protected Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

        public SOLLAVOUser(int id, string name, bool isItMe)
        {
            this.id = id;
            this.name = name;
            this.isItMe = isItMe;
        }

        /// <summary>
        /// Layout: [0] id INT, [1] name SHORT_STRING, [2] privilegeId SHORT (GUEST 0, STANDARD 1,
        /// MODERATOR 2, ADMINISTRATOR 3), [3] playerId SHORT (in the room the array comes with:
        /// above 0 player, -1 spectator, 0 none), [4] variables SOLLAVO_ARRAY of user variable
        /// arrays (see SOLLAVOUserVariable.FromSOLLAVOArray), [5] AOI entry point (optional, MMO
        /// rooms only; read by the SetUserPosition handler through Vec3D.FromArray, not here).
        /// The player id is not read here: the user manager sets it for the room.
        /// </summary>
        public static SOLLAVOUser FromSOLLAVOArray(ISFSArray sfsa)
        {
            SOLLAVOUser user = new SOLLAVOUser(sfsa.GetInt(0), sfsa.GetShortString(1), false)
            {
                PrivilegeId = sfsa.GetShort(2)
            };

            ISFSArray vars = sfsa.GetSOLLAVOArray(4);
            for (int i = 0; i < vars.Size(); i++)
            {
                user.SetVariable(SOLLAVOUserVariable.FromSOLLAVOArray(vars.GetSOLLAVOArray(i)));
            }

            return user;
        }

        public override int Id
        {
            get { return id; }
        }

        public override string Name
        {
            get { return name; }
        }

        public override int PrivilegeId { get; internal set; }

        public override int PlayerId
        {
            get { return playerIdByRoomId.TryGetValue(lastPlayerRoomId, out int pid) ? pid : 0; }
        }

        public override bool IsItMe
        {
            get { return isItMe; }
        }

        public override bool IsPlayer
        {
            get { return PlayerId > 0; }
        }

        public override bool IsSpectator
        {
            get { return PlayerId < 0; }
        }

        public override bool IsGuest
        {
            get { return PrivilegeId == (int)UserPrivileges.GUEST; }
        }

        public override bool IsStandardUser
        {
            get { return PrivilegeId == (int)UserPrivileges.STANDARD; }
        }

        public override bool IsModerator
        {
            get { return PrivilegeId == (int)UserPrivileges.MODERATOR; }
        }

        public override bool IsAdmin
        {
            get { return PrivilegeId == (int)UserPrivileges.ADMINISTRATOR; }
        }

        public override Vec3D AOIEntryPoint { get; internal set; }

        public override IUserManager UserManager { get; internal set; }

        public override int GetPlayerId(Room room)
        {
            return playerIdByRoomId.TryGetValue(room.Id, out int pid) ? pid : 0;
        }

        public override bool IsPlayerInRoom(Room room)
        {
            return GetPlayerId(room) > 0;
        }

        public override bool IsSpectatorInRoom(Room room)
        {
            return GetPlayerId(room) < 0;
        }

        public override bool IsJoinedInRoom(Room room)
        {
            return room.ContainsUser(this);
        }

        public override bool ContainsVariable(string varName)
        {
            return variables.ContainsKey(varName);
        }

        public override UserVariable GetVariable(string varName)
        {
            return variables.TryGetValue(varName, out UserVariable var) ? var : null;
        }

        public override IList<UserVariable> GetVariables()
        {
            return new List<UserVariable>(variables.Values);
        }

        internal override void SetPlayerId(int id, Room room)
        {
            playerIdByRoomId[room.Id] = id;
            lastPlayerRoomId = room.Id;
        }

        internal override void RemovePlayerId(Room room)
        {
            playerIdByRoomId.Remove(room.Id);
        }

        /// <summary>
        /// A NULL variable deletes the variable of that name.
        /// </summary>
        internal override void SetVariable(UserVariable var)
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

        internal override void SetVariables(IList<UserVariable> variables)
        {
            foreach (UserVariable var in variables)
            {
                SetVariable(var);
            }
        }

        public override string ToString()
        {
            return string.Format("[User: {0}, Id: {1}, isMe: {2}]", name, id, isItMe);
        }
    }
}
