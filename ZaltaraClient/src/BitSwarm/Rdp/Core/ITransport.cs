using Zaltara.Client.BitSwarm.Rdp.Data;
using System;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    /// <summary>
    /// Handles the communication with the wire.
    /// </summary>
    interface ITransport
    {
        /// <summary>
        /// Called for each incoming buffer from the Wire. 
        /// It must me set by the upper level normally it shouldn't be set here
        /// </summary>
        TxpCallback IncomingDataHandler { get; set; }

        /// <summary>
        /// Called for each outgoing buffer. 
        /// </summary>
        TxpCallback OutgoingDataHandler { get; set; }

       
        /// <summary>
        /// The handler gets the endpoint the ping came from.
        /// </summary>
        PingCallback IncomingPingHandler { get; set; }

       
        /// <summary>
        /// The handler gets only an error message string. No endpoint is passed.
        /// </summary>
        ReliableErrorCallback ReliableErrorHandler { get; set; }

        void Init();

        void Destroy();

        /// <summary>
        /// The configuration instance used by the transport implementation
        /// </summary>
        TransportConfig GetCfg();

        /// <summary>
        /// This is where bytes arrive from the wire. The sender parameter identifies the remote
        /// endpoint.
        /// </summary>
        void DataReceived(byte[] bytes, EndPoint sender);

        /// <summary>
        /// The mode is chosen per call, so one transport carries RAW_UDP, UNRELIABLE_ORDERED and
        /// RELIABLE_ORDERED traffic side by side.
        /// </summary>
        void SendData(byte[] data, TxpMode mode, EndPoint dest);

        /// <summary>
        /// Update Transport inbound bytes counters
        /// </summary>
        /// <param name="inBytes"></param>
        void AddInBytes(long inBytes);


        /// <summary>
        /// Update Transport outbound bytes counters
        /// </summary>
        /// <param name="outBytes"></param>
        void AddOutBytes(long outBytes);


        /// <summary>
        /// Update Transport inbound packet counters
        /// </summary>
        void AddInPacket();

        /// <summary>
        ///  Update Transport outbound packet counters
        /// </summary>
        void AddOutPacket();

        /// <summary>
        /// Update Transport retransmitted packet counters
        /// </summary>
        void AddRtx();

        void SendPing(EndPoint dest);

        /// <summary>
        /// The average Round Trip Time
        /// </summary>
        int GetAverageRTT();

        /// <summary>
        /// This is a separate figure from GetAverageRTT. The name limits it to reliable traffic.
        /// </summary>
        int GetAverageReliableRTT();

        
        int GetAverageUnreliableRTT();

        /// <summary>
        /// Returns the time in ms of the last PING packet
        /// </summary>
        long GetLastPingSendTime();

        /// <summary>
        /// Transport version string
        /// </summary>
        string Version();


        public delegate void PingCallback(EndPoint endPoint);

        public delegate void ReliableErrorCallback(string errMsg);

        /// <summary>
        /// Each buffer carries its TxpMode, so handlers can tell how it was sent. Because the
        /// delegates are nested in the interface, outside code names them ITransport.TxpCallback
        /// and so on.
        /// </summary>
        public delegate void TxpCallback(byte[] data, EndPoint endpoint,TxpMode mode);


    }
}
