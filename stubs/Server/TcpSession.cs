// A stand-in for the game server, not the real one.
using System.Net.Sockets;

namespace Zaltara.Server
{
    /// <summary>A session over a TCP socket.</summary>
    internal sealed class TcpSession : Session
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        public TcpSession(GameServer server, TcpClient client) : base(server)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public void Run()
        {
            Thread t = new Thread(ReadLoop) { IsBackground = true, Name = "tcp-session" };
            t.Start();
        }

        private void ReadLoop()
        {
            byte[] buf = new byte[8192];

            try
            {
                int n;

                while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                    OnData(buf, 0, n);
            }
            catch (Exception e)
            {
                if (!IsClosed)
                    Server.Log("tcp session closed: " + e.Message);
            }

            Close();
        }

        protected override void Write(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        protected override void CloseTransport()
        {
            client.Close();
        }
    }
}
