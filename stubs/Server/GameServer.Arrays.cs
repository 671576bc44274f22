// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Server
{
    /// <summary>
    /// The entity arrays the client reads, in the layouts its FromSOLLAVOArray methods document:
    /// SOLLAVORoom, SOLLAVOUser, SOLLAVOBuddy, MMOItem, and the variable arrays
    /// (SOLLAVORoomVariable, SOLLAVOUserVariable, SOLLAVOBuddyVariable, MMOItemVariable), which the
    /// server keeps as the client sent them.
    /// </summary>
    public sealed partial class GameServer
    {
        /// <summary>SOLLAVORoom: id, name, group, isGame, isHidden, isPasswordProtected, userCount, maxUsers, vars, specCount, maxSpec, audio, isMMO.</summary>
        internal ISFSArray RoomArray(ZoneRoom room)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(room.Id);
            a.AddShortString(room.Name);
            a.AddShortString(room.GroupId);
            a.AddBool(room.IsGame);
            a.AddBool(false); // no room of the stand-in is hidden
            a.AddBool(room.IsPasswordProtected);
            a.AddShort((short)room.UserCount);
            a.AddShort((short)room.MaxUsers);
            a.AddSOLLAVOArray(VarArray(room.Variables.Values));
            a.AddShort((short)room.SpectatorCount);
            a.AddShort((short)room.MaxSpectators);
            a.AddBool(Settings.AudioEnabled);
            a.AddBool(room.IsMMO);
            return a;
        }

        internal ISFSArray RoomList(IEnumerable<ZoneRoom> rooms)
        {
            ISFSArray list = SOLLAVOArray.NewInstance();

            foreach (ZoneRoom r in rooms)
                list.AddSOLLAVOArray(RoomArray(r));

            return list;
        }

        /// <summary>
        /// SOLLAVOUser: id, name, privilege, playerId in the room, vars, then the position in an
        /// MMO room when asked for. Private user variables go only to their owner.
        /// </summary>
        internal ISFSArray UserArray(ZoneUser user, ZoneRoom room, ZoneUser viewer = null, bool withPosition = false)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(user.Id);
            a.AddShortString(user.Name);
            a.AddShort(user.PrivilegeId);
            a.AddShort((short)(room != null && user.PlayerIds.TryGetValue(room.Id, out int pid) ? pid : 0));
            a.AddSOLLAVOArray(VarArray(user.Variables.Values.Where(v => viewer == user || !IsFlagSet(v, 3))));

            if (withPosition && user.Position != null)
                a.Add(user.Position.ToArray());

            return a;
        }

        internal ISFSArray UserList(IEnumerable<ZoneUser> users, ZoneRoom room, ZoneUser viewer)
        {
            ISFSArray list = SOLLAVOArray.NewInstance();

            foreach (ZoneUser u in users)
                list.AddSOLLAVOArray(UserArray(u, room, viewer));

            return list;
        }

        /// <summary>
        /// SOLLAVOBuddy: id (-1 when not logged in), name, isBlocked, vars, isTemp. The vars are
        /// the buddy's own buddy variables plus "$online" (logged in, list initialised, online state on).
        /// </summary>
        internal ISFSArray BuddyArray(ZoneUser owner, string buddyName)
        {
            ZoneUser buddy = Zone.UserByName(buddyName);
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(buddy != null ? buddy.Id : -1);
            a.AddShortString(buddyName);
            a.AddBool(owner.Buddies.TryGetValue(buddyName, out bool blocked) && blocked);
            a.AddSOLLAVOArray(buddy != null ? BuddyVars(buddy) : SOLLAVOArray.NewInstance());
            a.AddBool(false);
            return a;
        }

        /// <summary>A user's buddy variables as its buddies see them, "$online" included.</summary>
        internal ISFSArray BuddyVars(ZoneUser user)
        {
            ISFSArray vars = VarArray(user.BuddyVariables.Values.Where(v => v.GetShortString(0) != ReservedBuddyVariables.BV_ONLINE));
            vars.AddSOLLAVOArray(OnlineVar(user.BuddyListInited && user.BuddyOnline));
            return vars;
        }

        internal static ISFSArray OnlineVar(bool online)
        {
            ISFSArray v = SOLLAVOArray.NewInstance();
            v.AddShortString(ReservedBuddyVariables.BV_ONLINE);
            v.AddByte((byte)VariableType.BOOL);
            v.AddBool(online);
            return v;
        }

        /// <summary>MMOItem: id, vars, then the position when asked for.</summary>
        internal ISFSArray ItemArray(MMOItemState item, bool withPosition)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(item.Id);
            a.AddSOLLAVOArray(VarArray(item.Variables.Values));

            if (withPosition && item.Position != null)
                a.Add(item.Position.ToArray());

            return a;
        }

        internal static ISFSArray VarArray(IEnumerable<ISFSArray> vars)
        {
            ISFSArray list = SOLLAVOArray.NewInstance();

            foreach (ISFSArray v in vars)
                list.AddSOLLAVOArray(v);

            return list;
        }

        /// <summary>
        /// Stores variable arrays as sent: a NULL-typed variable deletes the one of that name.
        /// Returns the arrays applied, to push them on.
        /// </summary>
        internal static ISFSArray ApplyVars(Dictionary<string, ISFSArray> store, ISFSArray sent)
        {
            ISFSArray changed = SOLLAVOArray.NewInstance();

            for (int i = 0; i < sent.Size(); i++)
            {
                ISFSArray v = sent.GetSOLLAVOArray(i);
                string name = v.GetShortString(0);

                if (v.GetByte(1) == (byte)VariableType.NULL)
                    store.Remove(name);
                else
                    store[name] = v;

                changed.AddSOLLAVOArray(v);
            }

            return changed;
        }

        /// <summary>True when a variable array has the optional BOOL flag at this index set.</summary>
        internal static bool IsFlagSet(ISFSArray v, int index)
        {
            return v.Size() > index && v.GetBool(index);
        }
    }
}
