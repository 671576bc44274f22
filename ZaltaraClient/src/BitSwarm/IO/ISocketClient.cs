/*
 * Contract for an event-dispatching transport client: connect with an optional timeout, write
 * bytes with or without a transport type, disconnect or kill, report the socket state, and
 * Init/Destroy hooks that take untyped parameters.
 */
using Zaltara.Client.Core;

namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// Socket Client
    /// </summary>
    interface ISocketClient:IDispatchable
    {

        void Connect(string adr, int port);
        void Connect(string adr, int port, int timeoutMillis);
        bool IsConnected { get; }
        void Disconnect();
        void Disconnect(string reason, string errMessage = null);
        void Kill();
        void Write(byte[] data);
        void Write(byte[] data, TransportType txType);
        SocketState SocketState { get; }
        void Init(object parameters);
        void Destroy(object parameters);
    }
}
