// A stand-in for the game server, not the real one.
using System.Net.WebSockets;
using Microsoft.AspNetCore.Http;

namespace Zaltara.Server
{
    /// <summary>
    /// A session over a WebSocket (ws or wss): each framed packet goes out as one binary message;
    /// what comes in feeds the stream parser whatever the message boundaries.
    /// </summary>
    internal sealed class WebSocketSession : Session
    {
        private readonly HttpContext context;
        private readonly WebSocket socket;

        public WebSocketSession(GameServer server, HttpContext context, WebSocket socket) : base(server)
        {
            this.context = context;
            this.socket = socket;
        }

        /// <summary>Reads until the client closes or the connection breaks; the HTTP request lasts as long.</summary>
        public async Task Run()
        {
            byte[] buf = new byte[8192];

            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);

                    if (result.MessageType == WebSocketMessageType.Close)
                        break;

                    OnData(buf, 0, result.Count);
                }
            }
            catch (Exception e)
            {
                if (!IsClosed)
                    Server.Log("websocket session closed: " + e.Message);
            }

            Close();
        }

        protected override void Write(byte[] bytes)
        {
            socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        protected override void CloseTransport()
        {
            context.Abort();
        }
    }
}
