// A stand-in for the game server, not the real one.
using System.Collections.Generic;

namespace Zaltara.Server
{
    /// <summary>
    /// What the stand-in listens on and how its zone behaves. Every value can come from the
    /// command line (see Parse); a port of 0 means "pick a free port", and the server writes the
    /// port it got back into these settings.
    /// </summary>
    public sealed class ServerSettings
    {
        public string Host = "127.0.0.1";
        public int TcpPort = 9933;
        public int HttpPort = 8080;
        public int HttpsPort = 8443;
        public int UdpPort = 9933;
        public string Zone = "BasicExamples";
        /// <summary>Seconds without a message from a client before it gets the idle push (1005) and is closed.</summary>
        public int IdleTimeoutSeconds = 300;
        /// <summary>Seconds a dropped client's session is kept for a reconnection; 0 turns reconnection off.</summary>
        public int ReconnectionSeconds = 0;
        /// <summary>Host sent in the cluster push (600): where the game server of a cluster join lives.</summary>
        public string GameServerHost = "127.0.0.2";
        public bool AudioEnabled = false;
        public int CompressionThreshold = 1024;
        public int MaxMessageSize = 1000000;
        /// <summary>User name -> clear password. Empty: every name is accepted without a password check.</summary>
        public Dictionary<string, string> Users = new Dictionary<string, string>();
        /// <summary>User names that log in as moderators (privilege 2).</summary>
        public HashSet<string> Moderators = new HashSet<string>();
        /// <summary>User names that log in as administrators (privilege 3).</summary>
        public HashSet<string> Admins = new HashSet<string>();

        private static readonly string Usage =
            "Options: --host H --port N --http-port N --https-port N --udp-port N --zone NAME --idle-timeout SEC\n" +
            "         --reconnection SEC --game-server-host H --audio --compression-threshold N --max-message-size N\n" +
            "         --user NAME:PASSWORD (repeatable) --moderator NAME (repeatable) --admin NAME (repeatable)";

        public static ServerSettings Parse(string[] args)
        {
            ServerSettings s = new ServerSettings();

            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];

                if (a == "--audio")
                {
                    s.AudioEnabled = true;
                    continue;
                }

                if (i + 1 >= args.Length)
                    throw new ArgumentException("Missing value for " + a + "\n" + Usage);

                string v = args[++i];

                switch (a)
                {
                    case "--host": s.Host = v; break;
                    case "--port": s.TcpPort = int.Parse(v); break;
                    case "--http-port": s.HttpPort = int.Parse(v); break;
                    case "--https-port": s.HttpsPort = int.Parse(v); break;
                    case "--udp-port": s.UdpPort = int.Parse(v); break;
                    case "--zone": s.Zone = v; break;
                    case "--idle-timeout": s.IdleTimeoutSeconds = int.Parse(v); break;
                    case "--reconnection": s.ReconnectionSeconds = int.Parse(v); break;
                    case "--game-server-host": s.GameServerHost = v; break;
                    case "--compression-threshold": s.CompressionThreshold = int.Parse(v); break;
                    case "--max-message-size": s.MaxMessageSize = int.Parse(v); break;
                    case "--moderator": s.Moderators.Add(v); break;
                    case "--admin": s.Admins.Add(v); break;
                    case "--user":
                        int sep = v.IndexOf(':');
                        if (sep < 1)
                            throw new ArgumentException("--user wants NAME:PASSWORD");
                        s.Users[v.Substring(0, sep)] = v.Substring(sep + 1);
                        break;
                    default:
                        throw new ArgumentException("Unknown option " + a + "\n" + Usage);
                }
            }

            return s;
        }
    }
}
