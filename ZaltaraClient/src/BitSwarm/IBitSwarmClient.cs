using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Util;
using System;
namespace Zaltara.Client.BitSwarm
{
    /// <summary>
    /// BitSwarm Client methods.
    /// </summary>
    interface IBitSwarmClient : IDispatchable
    {
        ElneRen ElneRen { get; }
        /// <summary>
        /// Init Bitswarm clinet
        /// </summary>
        /// <param name="config"></param>
        void Init(ClientCoreConfig config);

        /// <summary>
        /// Connect to server
        /// </summary>
        void Connect();

        /// <summary>
        /// Overload with no reason; the overload below takes a reason string.
        /// </summary>
        void Disconnect();

        bool IsConnected { get; }
        IOHandler IOHandler { get; }

        /// <summary>
        /// Init UDP connection
        /// </summary>
        /// <param name="udpHost"></param>
        /// <param name="udpPort"></param>
        void ConnectUdp(string udpHost, int udpPort);

        /// <summary>
        /// Disconnect from server
        /// </summary>
        /// <param name="reason"></param>
        void Disconnect(String reason);

        /// <summary>
        /// Counterpart of ConnectUdp; it closes the UDP channel, not the main connection.
        /// </summary>
        void DisconnectUdp();

        void KillConnection();
        /// <summary>
        /// The flag passed in tells whether the reconnection attempt succeeded.
        /// </summary>
        void CompleteReconnection(bool success);
        ConfigData ConfigData { get; }

        /// <summary>
        /// Tracked apart from IsConnected, because UDP is opened and closed by its own methods.
        /// </summary>
        bool IsUdpConnected { get; }
        NetDebugLevel NetDebugLevel { get; }

        /// <summary>
        /// currently connecting by socket, HTTP or WebSocket
        /// </summary>
        ConnectionMode ConnectionMode { get; }
	}
}
