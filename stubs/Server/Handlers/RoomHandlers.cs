// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;

namespace Zaltara.Server
{
    /// <summary>
    /// Join, leave, create, the room changes (name, password, capacity), group subscriptions,
    /// spectator/player switches, quick join of a game, and room bans.
    /// </summary>
    public sealed partial class GameServer
    {
        private void RegisterRoomHandlers()
        {
            On(0, BaseRequest.JoinRoom, OnJoinRoom);
            On(0, BaseRequest.LeaveRoom, OnLeaveRoom);
            On(0, BaseRequest.CreateRoom, OnCreateRoom);
            On(0, BaseRequest.ChangeRoomName, OnChangeRoomName);
            On(0, BaseRequest.ChangeRoomPassword, OnChangeRoomPassword);
            On(0, BaseRequest.ChangeRoomCapacity, OnChangeRoomCapacity);
            On(0, BaseRequest.SubscribeRoomGroup, OnSubscribeGroup);
            On(0, BaseRequest.UnsubscribeRoomGroup, OnUnsubscribeGroup);
            On(0, BaseRequest.SpectatorToPlayer, OnSpectatorToPlayer);
            On(0, BaseRequest.PlayerToSpectator, OnPlayerToSpectator);
            On(0, BaseRequest.QuickJoinGame, OnQuickJoinGame);
            On(0, BaseRequest.BanUsersFromRoom, OnBanUsers);
            On(0, BaseRequest.UnbanUsersFromRoom, OnUnbanUsers);
        }

        private void OnJoinRoom(Session s, Frame f)
        {
            ISFSObject p = f.Params;
            ZoneRoom room = p.ContainsKey(JoinRoomRequest.KEY_ROOM_ID)
                ? Zone.RoomById(p.GetInt(JoinRoomRequest.KEY_ROOM_ID).Value)
                : Zone.RoomByName(p.GetString(JoinRoomRequest.KEY_ROOM_NAME));
            string name = room?.Name ?? (p.GetString(JoinRoomRequest.KEY_ROOM_NAME) ?? p.GetInt(JoinRoomRequest.KEY_ROOM_ID).ToString());

            ISFSObject error = JoinError(s.User, room, name, p.GetString(JoinRoomRequest.KEY_PASS) ?? "", p.GetBool(JoinRoomRequest.KEY_AS_SPECTATOR) == true);

            if (error != null)
            {
                Reply(s, f, BaseRequest.JoinRoom, error);
                return;
            }

            JoinRoom(s.User, room, p.GetBool(JoinRoomRequest.KEY_AS_SPECTATOR) == true, f);
        }

        /// <summary>Why a user may not join a room (as the client's error reply), or null when it may.</summary>
        private ISFSObject JoinError(ZoneUser user, ZoneRoom room, string name, string pass, bool asSpectator)
        {
            if (room == null)
                return Error(SOLLAVOErrorCode.ROOM_NOT_FOUND, name);

            if (user.Rooms.Contains(room))
                return Error(SOLLAVOErrorCode.INVALID_REQUEST, "already joined in " + room.Name);

            if (room.Banned.TryGetValue(user.Name, out DateTime until) && until > DateTime.UtcNow)
                return Error(SOLLAVOErrorCode.ROOM_BANNED, room.Name);

            if (room.IsPasswordProtected && room.Password != pass)
                return Error(SOLLAVOErrorCode.ROOM_WRONG_PASSWORD, room.Name);

            bool full = asSpectator && room.IsGame ? room.SpectatorCount >= room.MaxSpectators : room.UserCount >= room.MaxUsers;
            return full ? Error(SOLLAVOErrorCode.ROOM_FULL, room.Name) : null;
        }

        /// <summary>
        /// Puts the user in the room (a player with the lowest free id in a game room, unless it
        /// asks to be a spectator), answers with the room and its user list, tells the users
        /// inside and the count to the group's subscribers.
        /// </summary>
        private void JoinRoom(ZoneUser user, ZoneRoom room, bool asSpectator, Frame f = null)
        {
            if (room.IsGame)
                user.PlayerIds[room.Id] = asSpectator ? -1 : FreePlayerId(room);

            room.Users.Add(user);
            user.Rooms.Add(room);

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(JoinRoomRequest.KEY_ROOM, RoomArray(room));
            o.PutSOLLAVOArray(JoinRoomRequest.KEY_USER_LIST, UserList(room.Users, room, user));

            if (f != null)
                Reply(user.Session, f, BaseRequest.JoinRoom, o);
            else
                user.Send(0, BaseRequest.JoinRoom, o);

            foreach (ZoneUser other in room.Users.Where(u => u != user))
            {
                ISFSObject enter = SOLLAVOObject.NewInstance();
                enter.PutInt(PushKeys.ROOM_ID, room.Id);
                enter.PutSOLLAVOArray(PushKeys.USER, UserArray(user, room, other));
                other.Send(0, PushKeys.UserEnterRoom, enter);
            }

            PushUserCount(room);
            Log(user.Name + " joined " + room.Name);
        }

        private static int FreePlayerId(ZoneRoom room)
        {
            int id = 1;

            while (room.Users.Any(u => u.PlayerIds.TryGetValue(room.Id, out int p) && p == id))
                id++;

            return id;
        }

        private void OnLeaveRoom(Session s, Frame f)
        {
            ZoneRoom room = Zone.RoomById(f.Params.GetInt(LeaveRoomRequest.KEY_ROOM_ID) ?? -1);

            if (room != null && s.User.Rooms.Contains(room))
                LeaveRoom(s.User, room, true);
        }

        /// <summary>
        /// Takes the user out of the room. With notify, everyone inside (the user included, for
        /// whom it is the answer) gets the user-exit push; the group gets the new count. A room a
        /// user created goes when it empties.
        /// </summary>
        private void LeaveRoom(ZoneUser user, ZoneRoom room, bool notify)
        {
            if (notify)
            {
                ISFSObject exit = SOLLAVOObject.NewInstance();
                exit.PutInt(PushKeys.ROOM_ID, room.Id);
                exit.PutInt(PushKeys.USER, user.Id);

                foreach (ZoneUser u in room.Users)
                    u.Send(0, PushKeys.UserExitRoom, exit);
            }

            room.Users.Remove(user);
            user.Rooms.Remove(room);
            user.PlayerIds.Remove(room.Id);

            if (room.IsMMO)
                LeaveProximity(user, room);

            EndAudioStream(user, room);

            if (room.Owner != null && room.Users.Count == 0)
                RemoveRoom(room);
            else
                PushUserCount(room);
        }

        /// <summary>A room is gone: the group's subscribers get the room-lost push.</summary>
        private void RemoveRoom(ZoneRoom room)
        {
            Zone.Rooms.Remove(room.Id);
            ISFSObject lost = SOLLAVOObject.NewInstance();
            lost.PutInt(PushKeys.ROOM_ID, room.Id);

            foreach (ZoneUser u in Zone.Users.Values.Where(u => u.Groups.Contains(room.GroupId)))
                u.Send(0, PushKeys.RoomLost, lost);
        }

        /// <summary>The count push (1001) to the group's subscribers and the room's own users.</summary>
        private void PushUserCount(ZoneRoom room)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(PushKeys.ROOM_ID, room.Id);
            o.PutShort(PushKeys.USER_COUNT, (short)room.UserCount);
            o.PutShort(PushKeys.SPECTATOR_COUNT, (short)room.SpectatorCount);

            foreach (ZoneUser u in Zone.Subscribers(room).Union(room.Users))
                u.Send(0, PushKeys.UserCountChange, o);
        }

        /// <summary>
        /// Creates a room owned by the sender. The sender and every subscriber of the group get
        /// the new room; with autojoin the sender then joins it.
        /// </summary>
        private void OnCreateRoom(Session s, Frame f)
        {
            ISFSObject p = f.Params;
            string name = p.GetString(CreateRoomRequest.KEY_NAME);

            if (Zone.RoomByName(name) != null)
            {
                Reply(s, f, BaseRequest.CreateRoom, Error(SOLLAVOErrorCode.ROOM_NAME_TAKEN, name));
                return;
            }

            ZoneRoom room = CreateRoom(p, s.User);
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(CreateRoomRequest.KEY_ROOM, RoomArray(room));
            Reply(s, f, BaseRequest.CreateRoom, o);

            if (p.GetBool(CreateRoomRequest.KEY_AUTOJOIN) == true)
                JoinRoom(s.User, room, false);
        }

        /// <summary>Adds a room made from create-room settings, owned by the user; the group's other subscribers get it.</summary>
        private ZoneRoom CreateRoom(ISFSObject p, ZoneUser owner)
        {
            ZoneRoom room = new ZoneRoom
            {
                Name = p.GetString(CreateRoomRequest.KEY_NAME),
                Password = p.GetString(CreateRoomRequest.KEY_PASSWORD) ?? "",
                GroupId = p.GetString(CreateRoomRequest.KEY_GROUP_ID) ?? "default",
                IsGame = p.GetBool(CreateRoomRequest.KEY_ISGAME) == true,
                MaxUsers = p.GetInt(CreateRoomRequest.KEY_MAXUSERS) ?? 10,
                MaxSpectators = p.GetInt(CreateRoomRequest.KEY_MAXSPECTATORS) ?? 0,
                Owner = owner
            };

            if (p.ContainsKey(CreateRoomRequest.KEY_ROOMVARS))
                ApplyVars(room.Variables, p.GetSOLLAVOArray(CreateRoomRequest.KEY_ROOMVARS));

            Zone.AddRoom(room);
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(CreateRoomRequest.KEY_ROOM, RoomArray(room));

            foreach (ZoneUser u in Zone.Subscribers(room).Where(u => u != owner))
                u.Send(0, BaseRequest.CreateRoom, o);

            return room;
        }

        /// <summary>
        /// Finds the room of a change request and checks that the sender owns it (or moderates);
        /// answers the error itself and returns null otherwise.
        /// </summary>
        private ZoneRoom OwnedRoom(Session s, Frame f, int action, string roomKey)
        {
            int id = f.Params.GetInt(roomKey) ?? -1;
            ZoneRoom room = Zone.RoomById(id);

            if (room == null)
                Reply(s, f, action, Error(SOLLAVOErrorCode.ROOM_NOT_FOUND, id.ToString()));
            else if (room.Owner != s.User && s.User.PrivilegeId < 2)
                Reply(s, f, action, Error(SOLLAVOErrorCode.NOT_ENOUGH_PERMISSION, "change room " + room.Name));
            else
                return room;

            return null;
        }

        /// <summary>Sends a room change to everyone who sees the room: its group's subscribers and the users inside.</summary>
        private void PushRoomChange(ZoneRoom room, int action, ISFSObject o)
        {
            foreach (ZoneUser u in Zone.Subscribers(room).Union(room.Users).ToList())
                u.Send(0, action, o);
        }

        private void OnChangeRoomName(Session s, Frame f)
        {
            ZoneRoom room = OwnedRoom(s, f, BaseRequest.ChangeRoomName, ChangeRoomNameRequest.KEY_ROOM);
            string name = f.Params.GetString(ChangeRoomNameRequest.KEY_NAME);

            if (room != null && Zone.RoomByName(name) != null)
                Reply(s, f, BaseRequest.ChangeRoomName, Error(SOLLAVOErrorCode.ROOM_NAME_TAKEN, name));
            else if (room != null)
            {
                room.Name = name;
                // The request's keys (room id, new name) are the answer's.
                PushRoomChange(room, BaseRequest.ChangeRoomName, f.Params);
            }
        }

        private void OnChangeRoomPassword(Session s, Frame f)
        {
            ZoneRoom room = OwnedRoom(s, f, BaseRequest.ChangeRoomPassword, ChangeRoomPasswordStateRequest.KEY_ROOM);

            if (room != null)
            {
                // The request carries the new password; the answer only whether there is one.
                room.Password = f.Params.GetString(ChangeRoomPasswordStateRequest.KEY_PASS) ?? "";
                ISFSObject o = SOLLAVOObject.NewInstance();
                o.PutInt(ChangeRoomPasswordStateRequest.KEY_ROOM, room.Id);
                o.PutBool(ChangeRoomPasswordStateRequest.KEY_PASS, room.IsPasswordProtected);
                PushRoomChange(room, BaseRequest.ChangeRoomPassword, o);
            }
        }

        private void OnChangeRoomCapacity(Session s, Frame f)
        {
            ZoneRoom room = OwnedRoom(s, f, BaseRequest.ChangeRoomCapacity, ChangeRoomCapacityRequest.KEY_ROOM);

            if (room != null)
            {
                room.MaxUsers = f.Params.GetInt(ChangeRoomCapacityRequest.KEY_USER_SIZE).Value;
                room.MaxSpectators = f.Params.GetInt(ChangeRoomCapacityRequest.KEY_SPEC_SIZE).Value;
                // The request's keys (room id, max users, max spectators) are the answer's.
                PushRoomChange(room, BaseRequest.ChangeRoomCapacity, f.Params);
            }
        }

        private void OnSubscribeGroup(Session s, Frame f)
        {
            string group = f.Params.GetString(SubscribeRoomGroupRequest.KEY_GROUP_ID);

            if (!s.User.Groups.Add(group))
            {
                Reply(s, f, BaseRequest.SubscribeRoomGroup, Error(SOLLAVOErrorCode.ROOM_GROUP_ALREADY_SUBSCRIBED, group));
                return;
            }

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(SubscribeRoomGroupRequest.KEY_GROUP_ID, group);
            o.PutSOLLAVOArray(SubscribeRoomGroupRequest.KEY_ROOM_LIST, RoomList(Zone.Rooms.Values.Where(r => r.GroupId == group)));
            Reply(s, f, BaseRequest.SubscribeRoomGroup, o);
        }

        private void OnUnsubscribeGroup(Session s, Frame f)
        {
            string group = f.Params.GetString(UnsubscribeRoomGroupRequest.KEY_GROUP_ID);

            if (!s.User.Groups.Remove(group))
            {
                Reply(s, f, BaseRequest.UnsubscribeRoomGroup, Error(SOLLAVOErrorCode.ROOM_GROUP_NOT_SUBSCRIBED, group));
                return;
            }

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(UnsubscribeRoomGroupRequest.KEY_GROUP_ID, group);
            Reply(s, f, BaseRequest.UnsubscribeRoomGroup, o);
        }

        /// <summary>
        /// Finds the game room of a switch request that the sender is in; answers the error itself
        /// and returns null otherwise.
        /// </summary>
        private ZoneRoom JoinedGameRoom(Session s, Frame f, int action, string roomKey)
        {
            int id = f.Params.GetInt(roomKey) ?? -1;
            ZoneRoom room = Zone.RoomById(id);

            if (room == null || !room.IsGame)
                Reply(s, f, action, Error(SOLLAVOErrorCode.ROOM_NOT_FOUND, id.ToString()));
            else if (!s.User.Rooms.Contains(room))
                Reply(s, f, action, Error(SOLLAVOErrorCode.ROOM_NOT_JOINED, room.Name));
            else
                return room;

            return null;
        }

        private void OnSpectatorToPlayer(Session s, Frame f)
        {
            ZoneRoom room = JoinedGameRoom(s, f, BaseRequest.SpectatorToPlayer, SpectatorToPlayerRequest.KEY_ROOM_ID);

            if (room == null)
                return;

            if (room.UserCount >= room.MaxUsers)
            {
                Reply(s, f, BaseRequest.SpectatorToPlayer, Error(SOLLAVOErrorCode.ROOM_FULL, room.Name));
                return;
            }

            if (!s.User.IsPlayer(room))
                s.User.PlayerIds[room.Id] = FreePlayerId(room);

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(SpectatorToPlayerRequest.KEY_ROOM_ID, room.Id);
            o.PutInt(SpectatorToPlayerRequest.KEY_USER_ID, s.User.Id);
            o.PutShort(SpectatorToPlayerRequest.KEY_PLAYER_ID, (short)s.User.PlayerIds[room.Id]);
            PushSwitch(room, BaseRequest.SpectatorToPlayer, o);
        }

        private void OnPlayerToSpectator(Session s, Frame f)
        {
            ZoneRoom room = JoinedGameRoom(s, f, BaseRequest.PlayerToSpectator, PlayerToSpectatorRequest.KEY_ROOM_ID);

            if (room == null)
                return;

            if (s.User.IsPlayer(room) && room.SpectatorCount >= room.MaxSpectators)
            {
                Reply(s, f, BaseRequest.PlayerToSpectator, Error(SOLLAVOErrorCode.ROOM_FULL, room.Name));
                return;
            }

            s.User.PlayerIds[room.Id] = -1;
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(PlayerToSpectatorRequest.KEY_ROOM_ID, room.Id);
            o.PutInt(PlayerToSpectatorRequest.KEY_USER_ID, s.User.Id);
            PushSwitch(room, BaseRequest.PlayerToSpectator, o);
        }

        /// <summary>A spectator/player switch: the users inside get it, and with the group's subscribers the new counts.</summary>
        private void PushSwitch(ZoneRoom room, int action, ISFSObject o)
        {
            foreach (ZoneUser u in room.Users)
                u.Send(0, action, o);

            PushUserCount(room);
        }

        /// <summary>
        /// Joins the first game room of the listed groups that has a free player place and matches
        /// the expression; the answer is the normal join, or a join error on this action.
        /// </summary>
        private void OnQuickJoinGame(Session s, Frame f)
        {
            ICollection<string> groups = f.Params.GetStringArray(QuickJoinGameRequest.KEY_GROUP_LIST) ?? new List<string>();
            ISFSArray expr = f.Params.GetSOLLAVOArray(QuickJoinGameRequest.KEY_MATCH_EXPRESSION);

            ZoneRoom room = FreeGameRoom(s.User, groups, expr);

            if (room == null)
            {
                Reply(s, f, BaseRequest.QuickJoinGame, Error(SOLLAVOErrorCode.ROOM_NOT_FOUND, string.Join(",", groups)));
                return;
            }

            JoinRoom(s.User, room, false);
        }

        /// <summary>
        /// The first game room of the groups (of any group when null) that the user may join as a
        /// player and that matches the expression (any room when null); null if none.
        /// </summary>
        private ZoneRoom FreeGameRoom(ZoneUser user, ICollection<string> groups, ISFSArray expr)
        {
            return Zone.Rooms.Values.FirstOrDefault(r => r.IsGame && (groups == null || groups.Contains(r.GroupId))
                && JoinError(user, r, r.Name, "", false) == null && (expr == null || Matches(expr, r.Variables)));
        }

        /// <summary>
        /// Bans users from a room for the given time (minutes or hours): each banned user still
        /// inside is taken out of it, and cannot join it again until the ban ends or is lifted.
        /// </summary>
        private void OnBanUsers(Session s, Frame f)
        {
            ZoneRoom room = Zone.RoomById(f.Params.GetInt(BanUsersFromRoomRequest.KEY_ROOM) ?? -1);

            if (room == null || (room.Owner != s.User && s.User.PrivilegeId < 2))
                return;

            int interval = f.Params.GetInt(BanUsersFromRoomRequest.KEY_INTERVAL) ?? 0;
            TimeSpan time = f.Params.GetByte(BanUsersFromRoomRequest.KEY_TIME_UNIT) == 1 ? TimeSpan.FromHours(interval) : TimeSpan.FromMinutes(interval);

            foreach (int id in f.Params.GetIntArray(BanUsersFromRoomRequest.KEY_USERS))
            {
                ZoneUser target = Zone.UserById(id);

                if (target == null || target == s.User)
                    continue;

                room.Banned[target.Name] = DateTime.UtcNow + time;

                if (room.Users.Contains(target))
                    LeaveRoom(target, room, true);
            }
        }

        private void OnUnbanUsers(Session s, Frame f)
        {
            ZoneRoom room = Zone.RoomById(f.Params.GetInt(UnbanUsersFromRoomRequest.KEY_ROOM) ?? -1);

            if (room == null || (room.Owner != s.User && s.User.PrivilegeId < 2))
                return;

            foreach (string name in f.Params.GetShortStringArray(UnbanUsersFromRoomRequest.KEY_USERS))
                room.Banned.Remove(name);
        }
    }
}
