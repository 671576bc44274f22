// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Server
{
    /// <summary>Handshake (with reconnection), login, logout and ping.</summary>
    public sealed partial class GameServer
    {
        private void RegisterSessionHandlers()
        {
            On(0, BaseRequest.Handshake, OnHandshake);
            On(0, BaseRequest.Login, OnLogin);
            On(0, BaseRequest.Logout, OnLogout);
            On(0, BaseRequest.PingPong, (s, f) => Reply(s, f, BaseRequest.PingPong, SOLLAVOObject.NewInstance()));
        }

        /// <summary>
        /// A normal handshake gets the session token and the connection limits. A reconnection
        /// handshake (its token names a user kept after a drop) gets that user back: the reply says
        /// so with "rt" = true, and the old AES key applies again after it.
        /// </summary>
        private void OnHandshake(Session s, Frame f)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            string token = f.Params.GetString(HandshakeRequest.KEY_RECONNECTION_TOKEN);
            s.HandshakeDone = true;

            if (token != null)
            {
                ZoneUser user = Zone.Users.Values.FirstOrDefault(u => u.DroppedAt != null && u.Session.Token == token);
                o.PutBool(HandshakeRequest.KEY_RECONNECTION_TOKEN, user != null);
                o.PutString(HandshakeRequest.KEY_SESSION_TOKEN, token);
                s.Send(0, BaseRequest.Handshake, o);

                if (user != null)
                {
                    s.Token = token;
                    s.Codec.CryptoKey = user.Session.Codec.CryptoKey;
                    s.User = user;
                    user.Session = s;
                    user.DroppedAt = null;
                    Log("user " + user.Name + " reconnected");
                }

                return;
            }

            o.PutString(HandshakeRequest.KEY_SESSION_TOKEN, s.Token);
            o.PutInt(HandshakeRequest.KEY_COMPRESSION_THRESHOLD, Settings.CompressionThreshold);
            o.PutInt(HandshakeRequest.KEY_MAX_MESSAGE_SIZE, Settings.MaxMessageSize);
            o.PutBool(HandshakeRequest.KEY_AUDIO_STREAMING_ENABLED, Settings.AudioEnabled);
            s.Send(0, BaseRequest.Handshake, o);
        }

        private void OnLogin(Session s, Frame f)
        {
            string zone = f.Params.GetString(LoginRequest.KEY_ZONE_NAME);
            string name = f.Params.GetString(LoginRequest.KEY_USER_NAME) ?? "";
            string pass = f.Params.GetString(LoginRequest.KEY_PASSWORD) ?? "";
            short privilege = (short)UserPrivileges.STANDARD;

            if (zone != Zone.Name)
            {
                Reply(s, f, BaseRequest.Login, Error(SOLLAVOErrorCode.LOGIN_ZONE_UNKNOWN, zone ?? ""));
                return;
            }

            ClusterTicket ticket = TakeClusterTicket(name, pass);

            if (name.Length == 0)
            {
                name = Zone.NextGuestName();
                privilege = (short)UserPrivileges.GUEST;
            }
            else if (ticket == null && Settings.Users.Count > 0 && !Settings.Users.ContainsKey(name))
            {
                Reply(s, f, BaseRequest.Login, Error(SOLLAVOErrorCode.LOGIN_BAD_USER_NAME, name));
                return;
            }
            else if (ticket == null && Settings.Users.Count > 0 && PasswordUtil.SHA256Password(Settings.Users[name]) != pass)
            {
                Reply(s, f, BaseRequest.Login, Error(SOLLAVOErrorCode.LOGIN_BAD_PASSWORD, name));
                return;
            }

            if (s.User != null || Zone.UserByName(name) != null)
            {
                Reply(s, f, BaseRequest.Login, Error(SOLLAVOErrorCode.LOGIN_ALREADY_LOGGED, name));
                return;
            }

            ZoneUser user = Zone.AddUser(name);
            user.PrivilegeId = Settings.Admins.Contains(name) ? (short)UserPrivileges.ADMINISTRATOR : Settings.Moderators.Contains(name) ? (short)UserPrivileges.MODERATOR : privilege;
            user.Session = s;
            user.Groups.Add("default");
            s.User = user;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(LoginRequest.KEY_ZONE_NAME, Zone.Name);
            o.PutString(LoginRequest.KEY_USER_NAME, name);
            o.PutInt(LoginRequest.KEY_ID, user.Id);
            o.PutShort(LoginRequest.KEY_PRIVILEGE_ID, user.PrivilegeId);
            o.PutShort(LoginRequest.KEY_RECONNECTION_SECONDS, (short)Settings.ReconnectionSeconds);
            o.PutSOLLAVOArray(LoginRequest.KEY_ROOMLIST, RoomList(VisibleRooms(user)));

            // The login params come back as the reply's params (a real server's extension would fill them).
            ISFSObject loginParams = f.Params.GetSOLLAVOObject(LoginRequest.KEY_PARAMS);

            if (loginParams != null)
                o.PutSOLLAVOObject(LoginRequest.KEY_PARAMS, loginParams);

            Reply(s, f, BaseRequest.Login, o);
            Log("login " + name + " (id " + user.Id + ")");

            if (ticket != null)
                JoinClusterRoom(user, ticket);
        }

        private void OnLogout(Session s, Frame f)
        {
            RemoveUser(s.User);
            s.User = null;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(LogoutRequest.KEY_ZONE_NAME, Zone.Name);
            Reply(s, f, BaseRequest.Logout, o);
        }

        /// <summary>The rooms a user sees in its room list: the rooms of its groups.</summary>
        private IEnumerable<ZoneRoom> VisibleRooms(ZoneUser user)
        {
            return Zone.Rooms.Values.Where(r => user.Groups.Contains(r.GroupId));
        }

        /// <summary>
        /// A user leaves the zone: it leaves its rooms (the others get the user-lost push), its
        /// buddies learn it left, its invitations go.
        /// </summary>
        private void RemoveUser(ZoneUser user)
        {
            if (user == null || !Zone.Users.ContainsKey(user.Id))
                return;

            Zone.Users.Remove(user.Id);
            ISFSObject lost = SOLLAVOObject.NewInstance();
            lost.PutInt(PushKeys.USER, user.Id);

            foreach (ZoneUser other in user.Rooms.SelectMany(r => r.Users).Where(u => u != user).Distinct().ToList())
                other.Send(0, PushKeys.UserLost, lost);

            foreach (ZoneRoom room in user.Rooms.ToList())
                LeaveRoom(user, room, false);

            foreach (PendingInvitation inv in Zone.Invitations.Values.Where(i => i.Inviter == user).ToList())
                Zone.Invitations.Remove(inv.Id);

            NotifyBuddiesOfState(user, BuddyOnlineState.LEFT_THE_SERVER);
            Log("user " + user.Name + " left the zone");
        }
    }
}
