// A stand-in for the game server, not the real one.
using System.IO;

namespace Zaltara.Server
{
    /// <summary>
    /// A session over the HTTP tunnel: what the server writes waits here until the client's next
    /// poll takes it. The client never says goodbye: it stops polling, and a session whose polls
    /// have stopped for PollTimeoutSeconds is closed.
    /// </summary>
    internal sealed class BlueBoxSession : Session
    {
        /// <summary>Twice the client's slowest polling rate (5 s between a reply and the next poll).</summary>
        public static readonly int PollTimeoutSeconds = 10;

        private readonly MemoryStream written = new MemoryStream();

        public readonly string Id = Guid.NewGuid().ToString("N");

        public BlueBoxSession(GameServer server) : base(server)
        {
        }

        /// <summary>Every framed packet written since the last call, one after the other.</summary>
        public byte[] TakeWritten()
        {
            lock (written)
            {
                byte[] bytes = written.ToArray();
                written.SetLength(0);
                return bytes;
            }
        }

        protected override void Write(byte[] bytes)
        {
            lock (written)
                written.Write(bytes, 0, bytes.Length);
        }

        protected override void CloseTransport()
        {
            // Nothing to close: the session leaves the server's list and later posts get err01.
        }
    }
}
