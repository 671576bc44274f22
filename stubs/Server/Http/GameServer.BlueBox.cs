// A stand-in for the game server, not the real one.
namespace Zaltara.Server
{
    /// <summary>
    /// The HTTP tunnel: each POST carries "sessionId|command|data", data being "null" or the base64
    /// of one framed packet. connect opens a tunnel session, data feeds it, poll takes what the
    /// server wrote to it since the last poll; an unknown session id gets "err01|...".
    /// </summary>
    public sealed partial class GameServer
    {
        private static readonly string KEY_TUNNEL_FIELD = "sollavoHttp";
        private static readonly string TUNNEL_NULL = "null";

        private string OnBlueBox(string body)
        {
            string[] tokens = body.Split('|');

            if (tokens.Length < 3)
                return "err01|Invalid request";

            if (tokens[1] == "connect")
            {
                BlueBoxSession created = new BlueBoxSession(this);
                AddSession(created);
                return "connect|" + created.Id;
            }

            BlueBoxSession s = SessionsSnapshot().OfType<BlueBoxSession>().FirstOrDefault(x => x.Id == tokens[0]);

            if (s == null)
                return "err01|Invalid http session !";

            if (tokens[1] == "data")
            {
                byte[] data = Convert.FromBase64String(tokens[2]);

                // Data posts may run at the same time; the session's stream parser takes one at a time.
                lock (s)
                    s.OnData(data, 0, data.Length);

                return "data|" + TUNNEL_NULL;
            }

            s.LastActivity = DateTime.UtcNow;
            byte[] pending = s.TakeWritten();
            return "poll|" + (pending.Length == 0 ? TUNNEL_NULL : Convert.ToBase64String(pending));
        }
    }
}
