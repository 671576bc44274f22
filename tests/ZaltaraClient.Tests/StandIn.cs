using System.Collections.Concurrent;
using System.Reflection;
using Xunit;
using Zaltara.Client;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Requests;
using Zaltara.Server;

namespace ZaltaraClient.Tests
{
    /// <summary>
    /// Starts the stand-in server in-process on free loopback ports and connects ElneRen clients to
    /// it. Each client records every event it gets, so a test waits for the ones it expects.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string ZONE = "BasicExamples";
        public readonly GameServer Server;
        private readonly List<TestClient> clients = new List<TestClient>();

        public StandIn(Action<ServerSettings> configure = null)
        {
            ServerSettings settings = new ServerSettings { TcpPort = 0, HttpPort = 0, HttpsPort = 0, UdpPort = 0, Zone = ZONE };
            configure?.Invoke(settings);
            Server = GameServer.Start(settings);
        }

        public ServerSettings Settings => Server.Settings;

        /// <summary>The client configuration that points at this server.</summary>
        public ConfigData Config()
        {
            return new ConfigData
            {
                Host = Settings.Host,
                Port = Settings.TcpPort,
                HttpPort = Settings.HttpPort,
                HttpsPort = Settings.HttpsPort,
                UdpPort = Settings.UdpPort,
                Zone = ZONE
            };
        }

        /// <summary>A connected client (CONNECTION received), not logged in.</summary>
        public TestClient Connect(ConfigData cfg = null)
        {
            TestClient c = new TestClient();
            lock (clients)
                clients.Add(c);
            c.Sfs.Connect(cfg ?? Config());
            ApiEvent e = c.Wait(SOLLAVOEvent.CONNECTION);
            Assert.True((bool)e.GetParam(EventParam.Success), "connection failed: " + e.GetParam(EventParam.ErrorMessage));
            return c;
        }

        /// <summary>A connected and logged-in client.</summary>
        public TestClient Login(string name, ConfigData cfg = null)
        {
            TestClient c = Connect(cfg);
            c.Sfs.Send(new LoginRequest(name));
            c.Wait(SOLLAVOEvent.LOGIN);
            return c;
        }

        public void Dispose()
        {
            lock (clients)
                foreach (TestClient c in clients)
                    c.Dispose();
            Server.Dispose();
        }
    }

    public sealed class TestClient : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        public readonly ElneRen Sfs = new ElneRen();
        private readonly BlockingCollection<ApiEvent> events = new BlockingCollection<ApiEvent>();
        private readonly List<ApiEvent> skipped = new List<ApiEvent>();

        public TestClient()
        {
            foreach (Type t in new[] { typeof(SOLLAVOEvent), typeof(SOLLAVOBuddyEvent), typeof(ClusterEvent), typeof(SOLLAVOAudioEvent) })
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (f.FieldType == typeof(string))
                        Sfs.AddEventListener((string)f.GetValue(null), e => events.Add(e));
        }

        /// <summary>
        /// Returns the first event of that type not yet taken; events of other types met on the way
        /// are kept for later waits.
        /// </summary>
        public ApiEvent Wait(string type, TimeSpan? timeout = null)
        {
            lock (skipped)
            {
                ApiEvent kept = skipped.FirstOrDefault(e => e.Type == type);
                if (kept != null)
                {
                    skipped.Remove(kept);
                    return kept;
                }

                DateTime end = DateTime.UtcNow + (timeout ?? Timeout);
                while (true)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left < TimeSpan.Zero || !events.TryTake(out ApiEvent e, left))
                        throw new TimeoutException("no " + type + " event; got: " + string.Join(", ", skipped.Select(s => s.Type)));
                    if (e.Type == type)
                        return e;
                    skipped.Add(e);
                }
            }
        }

        /// <summary>Joins a room by name and returns it once ROOM_JOIN arrives.</summary>
        public Room Join(string room, bool asSpectator = false)
        {
            Sfs.Send(new JoinRoomRequest(room, asSpectator: asSpectator));
            return (Room)Wait(SOLLAVOEvent.ROOM_JOIN).GetParam(EventParam.Room);
        }

        /// <summary>True if an event of that type arrives within the time given.</summary>
        public bool Gets(string type, int millis)
        {
            try
            {
                Wait(type, TimeSpan.FromMilliseconds(millis));
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            try
            {
                if (Sfs.IsConnected)
                    Sfs.Disconnect();
            }
            catch (Exception)
            {
            }
        }
    }
}
