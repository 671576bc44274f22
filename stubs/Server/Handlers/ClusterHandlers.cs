// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Cluster;
using Zaltara.Client.Util;

namespace Zaltara.Server
{
    /// <summary>
    /// Cluster join-or-create. The lobby looks for a game room of the listed groups (every group
    /// when none is listed) that the user may join and that matches the expression; failing that,
    /// the room settings must name a room that does not exist yet. Then it answers with the
    /// game-server push (600): the game server host of the settings, a new access token and the
    /// zone; otherwise, or with no game server host set, with the load-balancer error push (1600).
    /// The token goes into a registry shared by every GameServer of the process, with the user
    /// name, the room (the match, or the settings to create) and the address the client is sent
    /// to: the game server host and the lobby's TCP port, which the client reuses. The stand-in
    /// listening at that address is the game server: a login there with that user name and the
    /// token as password (hashed, as LoginRequest sends it) is accepted once, even when its user
    /// list (--user) lacks the name, and puts the user in the room of that name, created from the
    /// settings if the game server has none. Tests run the game server as a second GameServer of
    /// the test process on another loopback address; the command-line stand-in runs one server
    /// only, so nothing there accepts its tokens.
    /// </summary>
    public sealed partial class GameServer
    {
        /// <summary>Hashed access token -> what it was issued for.</summary>
        private static readonly Dictionary<string, ClusterTicket> ClusterTickets = new Dictionary<string, ClusterTicket>();

        private void RegisterClusterHandlers()
        {
            On(0, BaseRequest.ClusterJoinOrCreateRequest, OnClusterJoinOrCreate);
        }

        private void OnClusterJoinOrCreate(Session s, Frame f)
        {
            ISFSObject settings = f.Params.GetSOLLAVOObject(ClusterJoinOrCreateRequest.KEY_ROOM_SETTINGS);
            string name = settings?.GetString(CreateRoomRequest.KEY_NAME);
            ZoneRoom match = FreeGameRoom(s.User, f.Params.GetStringArray(ClusterJoinOrCreateRequest.KEY_GROUP_LIST), f.Params.GetSOLLAVOArray(ClusterJoinOrCreateRequest.KEY_MATCH_EXPRESSION));

            if (string.IsNullOrEmpty(Settings.GameServerHost) || (match == null && (string.IsNullOrEmpty(name) || Zone.RoomByName(name) != null)))
            {
                s.Send(0, PushKeys.LoadBalancerError, SOLLAVOObject.NewInstance());
                return;
            }

            string token = Guid.NewGuid().ToString("N");

            lock (ClusterTickets)
            {
                ClusterTickets[PasswordUtil.SHA256Password(token)] = new ClusterTicket
                {
                    UserName = s.User.Name,
                    Host = Settings.GameServerHost,
                    Port = Settings.TcpPort,
                    RoomName = match?.Name ?? name,
                    RoomSettings = settings
                };
            }

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(PushKeys.HOST, Settings.GameServerHost);
            o.PutString(PushKeys.ACCESS_TOKEN, token);
            o.PutString(PushKeys.ZONE_NAME, Zone.Name);
            s.Send(0, BaseRequest.GameServerConnectionRequired, o);
        }

        /// <summary>The ticket of a token issued to that user for this server, taken out of the registry; null if none.</summary>
        private ClusterTicket TakeClusterTicket(string name, string hashedToken)
        {
            lock (ClusterTickets)
            {
                if (!ClusterTickets.TryGetValue(hashedToken, out ClusterTicket t) || t.UserName != name || t.Host != Settings.Host || t.Port != Settings.TcpPort)
                    return null;

                ClusterTickets.Remove(hashedToken);
                return t;
            }
        }

        /// <summary>After a login with a ticket: the user joins the ticket's room, created from its settings if missing.</summary>
        private void JoinClusterRoom(ZoneUser user, ClusterTicket t)
        {
            ZoneRoom room = Zone.RoomByName(t.RoomName) ?? CreateRoom(t.RoomSettings, user);
            ISFSObject error = JoinError(user, room, room.Name, t.RoomSettings?.GetString(CreateRoomRequest.KEY_PASSWORD) ?? "", false);

            if (error != null)
                user.Send(0, BaseRequest.JoinRoom, error);
            else
                JoinRoom(user, room, false);
        }
    }
}
