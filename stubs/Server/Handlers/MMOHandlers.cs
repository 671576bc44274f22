// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.MMO;

namespace Zaltara.Server
{
    /// <summary>
    /// MMO rooms: user positions with proximity lists (what each user sees within the room's
    /// area of interest), and MMO item variable pushes to the users who see the item.
    /// </summary>
    public sealed partial class GameServer
    {
        private void RegisterMMOHandlers()
        {
            On(0, BaseRequest.SetUserPosition, OnSetUserPosition);
        }

        /// <summary>
        /// Stores the position, answers the mover with what entered and left its area, and tells
        /// every other positioned user whose view of the mover changed.
        /// </summary>
        private void OnSetUserPosition(Session s, Frame f)
        {
            ZoneRoom room = Zone.RoomById(f.Params.GetInt(SetUserPositionRequest.KEY_ROOM) ?? -1);

            if (room == null || !room.IsMMO || !room.Users.Contains(s.User))
                return;

            s.User.Position = Vec3D.FromArray(f.Params.GetData(SetUserPositionRequest.KEY_VEC3D));
            UpdateProximity(s.User, room, true);

            foreach (ZoneUser other in room.Users.Where(u => u != s.User && u.Position != null))
            {
                if (other.SeenUsers.Contains(s.User.Id) != InAoi(room, other.Position, s.User.Position))
                    UpdateProximity(other, room, false);
            }
        }

        private static bool InAoi(ZoneRoom room, Vec3D a, Vec3D b)
        {
            return Math.Abs(a.X - b.X) <= room.AoiSize.X && Math.Abs(a.Y - b.Y) <= room.AoiSize.Y
                && (room.AoiSize.Z == 0 || Math.Abs(a.Z - b.Z) <= room.AoiSize.Z);
        }

        /// <summary>Recomputes what a user sees and sends it the change (always when asked, else only when something changed).</summary>
        private void UpdateProximity(ZoneUser user, ZoneRoom room, bool always)
        {
            List<ZoneUser> users = room.Users.Where(u => u != user && u.Position != null && InAoi(room, user.Position, u.Position)).ToList();
            List<MMOItemState> items = room.Items.Where(i => InAoi(room, user.Position, i.Position)).ToList();

            List<int> minusUsers = user.SeenUsers.Where(id => users.All(u => u.Id != id)).ToList();
            List<ZoneUser> plusUsers = users.Where(u => !user.SeenUsers.Contains(u.Id)).ToList();
            List<int> minusItems = user.SeenItems.Where(id => items.All(i => i.Id != id)).ToList();
            List<MMOItemState> plusItems = items.Where(i => !user.SeenItems.Contains(i.Id)).ToList();

            if (!always && minusUsers.Count + plusUsers.Count + minusItems.Count + plusItems.Count == 0)
                return;

            user.SeenUsers.Clear();
            user.SeenUsers.UnionWith(users.Select(u => u.Id));
            user.SeenItems.Clear();
            user.SeenItems.UnionWith(items.Select(i => i.Id));

            ISFSArray plusUserArr = SOLLAVOArray.NewInstance();
            plusUsers.ForEach(u => plusUserArr.AddSOLLAVOArray(UserArray(u, room, user, true)));
            ISFSArray plusItemArr = SOLLAVOArray.NewInstance();
            plusItems.ForEach(i => plusItemArr.AddSOLLAVOArray(ItemArray(i, true)));

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(SetUserPositionRequest.KEY_ROOM, room.Id);
            o.PutIntArray(SetUserPositionRequest.KEY_MINUS_USER_LIST, minusUsers);
            o.PutSOLLAVOArray(SetUserPositionRequest.KEY_PLUS_USER_LIST, plusUserArr);
            o.PutIntArray(SetUserPositionRequest.KEY_MINUS_ITEM_LIST, minusItems);
            o.PutSOLLAVOArray(SetUserPositionRequest.KEY_PLUS_ITEM_LIST, plusItemArr);
            user.Send(0, BaseRequest.SetUserPosition, o);
        }

        /// <summary>A user leaving an MMO room is forgotten by the others' proximity lists and forgets its own.</summary>
        private void LeaveProximity(ZoneUser user, ZoneRoom room)
        {
            foreach (ZoneUser u in room.Users)
                u.SeenUsers.Remove(user.Id);

            user.Position = null;
            user.SeenUsers.Clear();
            user.SeenItems.Clear();
        }

        /// <summary>Sets variables of an MMO item and pushes them (1007) to the users who see the item.</summary>
        private void SetItemVariables(int roomId, int itemId, ISFSArray vars)
        {
            ZoneRoom room = Zone.RoomById(roomId);
            MMOItemState item = room?.Items.FirstOrDefault(i => i.Id == itemId);

            if (item == null || vars == null)
                return;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(SetMMOItemVariablesRequest.KEY_ROOM_ID, room.Id);
            o.PutInt(SetMMOItemVariablesRequest.KEY_ITEM_ID, item.Id);
            o.PutSOLLAVOArray(SetMMOItemVariablesRequest.KEY_VAR_LIST, ApplyVars(item.Variables, vars));

            foreach (ZoneUser u in room.Users.Where(u => u.SeenItems.Contains(item.Id)))
                u.Send(0, PushKeys.SetMMOItemVariable, o);
        }
    }
}
