using System;
namespace Zaltara.Client.BitSwarm.IO.WebSocket
{
    abstract class BaseWebSocketClient : BaseSocketClient
    {
        public BaseWebSocketClient(BitSwarmClient bitSwarm) : base(bitSwarm)
        {
        }

        public abstract bool UseWSS { get; set; }

        protected Uri GetServerUri(String host, int port)
        {
            // UseWSS only switches the scheme between ws and wss; the path is always the same.
            return new Uri(String.Format("ws{0}://{1}:{2}/WebServices/websocket", UseWSS ? "s" : "", host, port));
        }

        public abstract void ProcessState();
    }
}
