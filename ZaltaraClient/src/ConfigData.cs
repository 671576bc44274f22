using Zaltara.Client.Util;

namespace Zaltara.Client
{
    /// <summary>
    /// Connection settings read by ElneRen and the transport clients. The defaults reach a server
    /// on the local machine, so a config needs only Host, Port and Zone set for another one.
    /// </summary>
    public class ConfigData
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 9933;
        public int UdpPort { get; set; } = 9933;
        public string Zone { get; set; }

        /// <summary>
        /// Used by the HTTP tunnel, the WebSocket and the upload URI; the HTTPS port also by the
        /// crypto key exchange.
        /// </summary>
        public int HttpPort { get; set; } = 8080;
        public int HttpsPort { get; set; } = 8443;

        /// <summary>
        /// A value above -1 sends UDP to that port on 127.0.0.1 instead of Host:UdpPort.
        /// </summary>
        public int UdpProxyPort { get; set; } = -1;

        /// <summary>
        /// In milliseconds; 0 or less waits for the TCP or WebSocket connection with no time limit.
        /// </summary>
        public int TcpConnectionTimeout { get; set; } = 0;

        public bool UseSSL { get; set; }

        /// <summary>
        /// Accepts any server certificate. ElneRen allows it only for a host on this machine.
        /// </summary>
        public bool AllowUnsafeSSL { get; set; }
        public bool UseWebSocket { get; set; }

        /// <summary>
        /// Sends UDP requests over TCP while no UDP connection exists, instead of dropping them.
        /// </summary>
        public bool UseTcpFallback { get; set; } = true;
        public bool TcpNoDelay { get; set; } = true;

        /// <summary>
        /// When true, events are queued until ElneRen.ProcessEvents is called.
        /// </summary>
        public bool ThreadSafeMode { get; set; }
        public NetDebugLevel NetDebugLevel { get; set; } = NetDebugLevel.OFF;

        public BlueBoxCfg BlueBox { get; set; } = new BlueBoxCfg();
        public ProxyCfg Proxy { get; set; } = new ProxyCfg();
        public AudioCfg Audio { get; set; } = new AudioCfg();
    }
}
