// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>
    /// One client connection, whatever carries its frames. A transport subclass only writes
    /// framed bytes and closes; it hands what it reads to OnData. The user logged in on the
    /// session, its session token and its AES key live here.
    /// </summary>
    internal abstract class Session
    {
        private readonly object sendLock = new object();
        private bool closed;

        public readonly GameServer Server;
        public readonly FrameCodec Codec;
        public string Token = Guid.NewGuid().ToString("N");
        public bool HandshakeDone;
        /// <summary>Set when the server ends the session with the 1005 push: no reconnection then.</summary>
        public bool EndedByServer;
        public ZoneUser User;
        public DateTime LastActivity = DateTime.UtcNow;

        protected Session(GameServer server)
        {
            Server = server;
            Codec = new FrameCodec(server.Settings.CompressionThreshold);
        }

        public bool IsClosed
        {
            get { return closed; }
        }

        /// <summary>Writes already framed bytes to the transport.</summary>
        protected abstract void Write(byte[] bytes);

        /// <summary>Closes the transport.</summary>
        protected abstract void CloseTransport();

        public void Send(int controller, int action, ISFSObject obj)
        {
            lock (sendLock)
            {
                if (!closed)
                    TryWrite(Codec.Encode(controller, action, obj));
            }
        }

        public void SendRaw(int controller, int action, byte[] data)
        {
            lock (sendLock)
            {
                if (!closed)
                    TryWrite(Codec.EncodeRaw(controller, action, data));
            }
        }

        private void TryWrite(byte[] bytes)
        {
            try
            {
                Write(bytes);
            }
            catch (Exception)
            {
                ThreadPool.QueueUserWorkItem(_ => Close());
            }
        }

        /// <summary>Bytes read from the transport; complete frames go to the server.</summary>
        public void OnData(byte[] data, int offset, int count)
        {
            LastActivity = DateTime.UtcNow;

            foreach (Frame frame in Codec.Feed(data, offset, count))
                Server.Dispatch(this, frame);
        }

        /// <summary>Closes the transport once and lets the server drop or keep the user.</summary>
        public void Close()
        {
            lock (sendLock)
            {
                if (closed)
                    return;

                closed = true;
            }

            try
            {
                CloseTransport();
            }
            catch (Exception)
            {
            }

            Server.OnSessionClosed(this);
        }
    }
}
