// A stand-in for the game server, not the real one.
using System.Net;
using System.Net.Sockets;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;

namespace Zaltara.Server
{
    /// <summary>
    /// The stand-in server: a TCP listener, the sessions, one zone held in memory, and the
    /// request handlers (the partial files under Handlers/). Every handler runs under the zone
    /// lock, so handlers never race each other.
    /// </summary>
    public sealed partial class GameServer : IDisposable
    {
        public readonly ServerSettings Settings;
        internal readonly Zone Zone;
        /// <summary>Set to print a line per connection event; null = silent.</summary>
        public Action<string> Logger;

        private readonly Dictionary<int, Action<Session, Frame>> handlers = new Dictionary<int, Action<Session, Frame>>();
        private readonly List<Session> sessions = new List<Session>();
        private TcpListener listener;
        private Timer timer;

        private GameServer(ServerSettings settings)
        {
            Settings = settings;
            Zone = new Zone(settings.Zone);

            RegisterSessionHandlers();
            RegisterRoomHandlers();
            RegisterVariableHandlers();
            RegisterMessageHandlers();
            RegisterFindHandlers();
            RegisterBuddyHandlers();
            RegisterInvitationHandlers();
            RegisterMMOHandlers();
            RegisterClusterHandlers();
            RegisterAudioHandlers();
        }

        /// <summary>
        /// Starts listening on Settings.Host (a loopback address). A TCP port of 0 picks a free one
        /// and writes it back into the settings. Dispose stops the server.
        /// </summary>
        public static GameServer Start(ServerSettings settings, Action<string> logger = null)
        {
            IPAddress address = IPAddress.Parse(settings.Host);

            if (!IPAddress.IsLoopback(address))
                throw new ArgumentException("The stand-in listens on loopback addresses only, not " + settings.Host);

            GameServer server = new GameServer(settings) { Logger = logger };
            server.listener = new TcpListener(address, settings.TcpPort);
            server.listener.Start();
            settings.TcpPort = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            server.listener.BeginAcceptTcpClient(server.OnAccept, null);
            server.StartHttp();
            server.StartUdp(address);
            server.timer = new Timer(_ => server.OnTick(), null, 500, 500);
            server.Log("listening on " + settings.Host + ":" + settings.TcpPort + ", zone " + settings.Zone);
            return server;
        }

        public void Dispose()
        {
            timer?.Dispose();
            listener?.Stop();
            udp?.Dispose();

            foreach (Session s in SessionsSnapshot())
                s.Close();

            StopHttp();
        }

        public void Log(string line)
        {
            Logger?.Invoke(line);
        }

        private void OnAccept(IAsyncResult ar)
        {
            TcpClient client;

            try
            {
                client = listener.EndAcceptTcpClient(ar);
                listener.BeginAcceptTcpClient(OnAccept, null);
            }
            catch (Exception)
            {
                return; // listener stopped
            }

            TcpSession session = new TcpSession(this, client);
            AddSession(session);
            session.Run();
        }

        /// <summary>Lets a session made by another transport (WebSocket, HTTP tunnel) take part.</summary>
        internal void AddSession(Session session)
        {
            lock (sessions)
                sessions.Add(session);
        }

        internal List<Session> SessionsSnapshot()
        {
            lock (sessions)
                return new List<Session>(sessions);
        }

        /// <summary>Registers the handler of a controller/action pair; a later call replaces an earlier one.</summary>
        internal void On(int controller, int action, Action<Session, Frame> handler)
        {
            handlers[(controller << 16) | (action & 0xFFFF)] = handler;
        }

        /// <summary>Runs the handler of a frame under the zone lock.</summary>
        internal void Dispatch(Session session, Frame frame)
        {
            lock (Zone)
            {
                // Extension calls use any action id, so controller 1 has one handler under action 0.
                int action = frame.Controller == 1 ? 0 : frame.Action;

                if (!handlers.TryGetValue((frame.Controller << 16) | (action & 0xFFFF), out Action<Session, Frame> handler))
                {
                    Log("no handler for " + frame.Controller + "/" + frame.Action);
                    return;
                }

                bool open = frame.Controller == 0 && (frame.Action == BaseRequest.Handshake || frame.Action == BaseRequest.Login || frame.Action == BaseRequest.PingPong);

                if (!session.HandshakeDone && !(frame.Controller == 0 && frame.Action == BaseRequest.Handshake))
                    return;

                if (session.User == null && !open)
                {
                    // Only handlers that read an error can be told; the others would fail on it.
                    if (frame.Controller == 0 && ErrorReplyActions.Contains(frame.Action))
                        Reply(session, frame, frame.Action, Error(SOLLAVOErrorCode.NOT_LOGGED_IN));

                    return;
                }

                try
                {
                    handler(session, frame);
                }
                catch (Exception e)
                {
                    Log("handler " + frame.Controller + "/" + frame.Action + " failed: " + e);

                    if (frame.Controller == 0 && ErrorReplyActions.Contains(frame.Action))
                        Reply(session, frame, frame.Action, Error(SOLLAVOErrorCode.INVALID_REQUEST, e.Message));
                }
            }
        }

        /// <summary>The actions whose client handler reads an error reply ("ec" + "ep").</summary>
        private static readonly HashSet<int> ErrorReplyActions = new HashSet<int>
        {
            BaseRequest.Login, BaseRequest.JoinRoom, BaseRequest.CreateRoom, BaseRequest.ChangeRoomName,
            BaseRequest.ChangeRoomPassword, BaseRequest.SubscribeRoomGroup, BaseRequest.UnsubscribeRoomGroup,
            BaseRequest.SpectatorToPlayer, BaseRequest.PlayerToSpectator, BaseRequest.ChangeRoomCapacity,
            BaseRequest.InitBuddyList, BaseRequest.AddBuddy, BaseRequest.BlockBuddy, BaseRequest.RemoveBuddy,
            BaseRequest.SetBuddyVariables, BaseRequest.GoOnline, BaseRequest.InvitationReply, BaseRequest.QuickJoinGame
        };

        /// <summary>Sends an answer (controller 0 unless told) back the way the frame came.</summary>
        internal void Reply(Session session, Frame frame, int action, ISFSObject obj, int controller = 0)
        {
            if (frame.ReplyVia != null)
                frame.ReplyVia(controller, action, obj);
            else
                session.Send(controller, action, obj);
        }

        /// <summary>The client's error form: "ec" short + "ep" string array.</summary>
        internal static ISFSObject Error(SOLLAVOErrorCode code, params string[] args)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutShort(BaseRequest.KEY_ERROR_CODE, (short)code);
            o.PutStringArray(BaseRequest.KEY_ERROR_PARAMS, args);
            return o;
        }

        /// <summary>
        /// A session is gone: its user is kept for a reconnection when the login allowed one and
        /// the server did not end the session itself; otherwise the user leaves the zone.
        /// </summary>
        internal void OnSessionClosed(Session session)
        {
            lock (sessions)
                sessions.Remove(session);

            lock (Zone)
            {
                ZoneUser user = session.User;

                if (user == null || user.Session != session)
                    return;

                if (Settings.ReconnectionSeconds > 0 && !session.EndedByServer)
                {
                    // The closed session stays with the user: its token and key serve the reconnection.
                    user.DroppedAt = DateTime.UtcNow;
                    Log("user " + user.Name + " dropped, kept for reconnection");
                }
                else
                {
                    RemoveUser(user);
                }
            }
        }

        /// <summary>Pushes 1005 with the idle reason (0) and closes, with no reconnection after it.</summary>
        internal void Disconnect(Session session)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutByte(PushKeys.DISCONNECT_REASON, 0);
            session.EndedByServer = true;
            session.Send(0, PushKeys.ClientDisconnect, o);
            // The client closes on the push; close here too after it had time to read it.
            Task.Delay(300).ContinueWith(_ => session.Close());
        }

        private void OnTick()
        {
            DateTime now = DateTime.UtcNow;

            foreach (Session s in SessionsSnapshot())
            {
                if (s is BlueBoxSession && (now - s.LastActivity).TotalSeconds > BlueBoxSession.PollTimeoutSeconds)
                {
                    Log("tunnel session closed, its polls stopped");
                    s.Close();
                }
                else if (!s.EndedByServer && (now - s.LastActivity).TotalSeconds > Settings.IdleTimeoutSeconds)
                {
                    Log("idle session closed");
                    Disconnect(s);
                }
            }

            lock (Zone)
            {
                ExpireInvitations();

                foreach (ZoneUser u in Zone.Users.Values.ToList())
                {
                    if (u.DroppedAt != null && (now - u.DroppedAt.Value).TotalSeconds > Settings.ReconnectionSeconds)
                        RemoveUser(u);
                }
            }
        }
    }
}
