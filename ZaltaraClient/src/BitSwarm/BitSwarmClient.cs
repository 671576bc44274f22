/*
 * Owns the client's network transports and turns their low-level events into BitSwarmEvent
 * notifications on a single dispatcher. Connect picks the TCP socket, HTTP tunnel or WebSocket
 * from connMode, and the WebSocket config flag overrides that choice. Each transport's connect,
 * disconnect, data and error callbacks are wired to handlers here, and received bytes go to the
 * IOHandler taken in Init. Until Init runs, ioHandler is null, so received data and Send calls are
 * skipped without notice. Unexpected disconnections start a time-bounded retry loop held in
 * reconState, which CompleteReconnection ends.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.IO.BBox;
using Zaltara.Client.BitSwarm.IO.WebSocket;
using Zaltara.Client.Controllers;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm;

internal class BitSwarmClient : IBitSwarmClient, IDispatchable
{
    private readonly ILogger              log         = ServiceProvider.GetLogger(typeof(BitSwarmClient));
    private readonly EventDispatcher      dispatcher;
    /// <summary>
    /// Controllers keyed by their Id and filled once by InitControllers; GetController returns null
    /// for an unknown id.
    /// </summary>
    private readonly IDictionary<int, IController> controllersById = new Dictionary<int, IController>();
    private readonly ConnSettings         connSettings    = new();
    private readonly ElneRen             elneRen;

    private IOHandler?             ioHandler;
    private BaseSocketClient?      tcpClient;
    private BaseUdpSocketClient?   udpClient;
    private BlueBoxClient?         bbClient;
    private BaseWebSocketClient?   wsClient;

    /// <summary>
    /// Current transport choice: Connect reads it, OnTcpError switches it to HTTP, and the
    /// disconnect and kill paths use it to pick which client to act on.
    /// </summary>
    private ConnectionMode    connMode;
    private CryptoInitializer? cryptoInitializer;
    private CryptoKey?         cryptoKey;
    /// <summary>
    /// Non-null while a reconnection cycle runs; it is created on the first AttemptReconnection and
    /// cleared when the time window runs out or when CompleteReconnection is called.
    /// </summary>
    private ReconnectionState? reconState;

    public BitSwarmClient(ElneRen elneRen)
    {
        dispatcher    = new EventDispatcher(this);
        this.elneRen = elneRen;
    }

    public void Init(ClientCoreConfig cfg)
    {
        ioHandler = cfg.IoHandler;

        // Init controllers
        InitControllers();
    }

    public void AddEventListener(string eventType, EventListenerDelegate listener)
    {
        dispatcher.AddEventListener(eventType, listener);
    }

    public void RemoveEventListener(string eventType, EventListenerDelegate listener)
    {
        dispatcher.RemoveEventListener(eventType, listener);
    }

    public void Connect()
    {
        // Force WebSocket connection mode, ignore port configuration
        if (ConfigData.UseWebSocket)
            connMode = ConnectionMode.WEBSOCKET;

        // A mode with no matching case connects nothing and raises no event.
        switch (connMode)
        {
            case ConnectionMode.SOCKET:
                ConnectTcp();
                break;

            case ConnectionMode.HTTP:
                ConnectBlueBox();
                break;

            case ConnectionMode.WEBSOCKET:
                ConnectWebSocket();
                break;
        }
    }

    public void CompleteReconnection(bool success)
    {
        // Cleared before dispatching, so listeners already see IsReconnecting as false.
        reconState = null;

        BitSwarmEvent evt;
        if (success)
        {
            evt = new BitSwarmEvent(BitSwarmEvent.CONNECTION_RESUME);
        }
        else
        {
            // On failure only the current mode's transport is destroyed and nulled, which lets a
            // later Connect build a fresh client instead of hitting the reuse guard.
            if (connMode == ConnectionMode.SOCKET)      { tcpClient?.Destroy(); tcpClient = null; }
            else if (connMode == ConnectionMode.WEBSOCKET) { wsClient?.Destroy(); wsClient = null; }

            var args = new Dictionary<string, object>
            {
                { EventParam.DisconnectionReason, ClientDisconnectionReason.RECONNECTION_FAILURE }
            };
            evt = new BitSwarmEvent(BitSwarmEvent.DISCONNECT, args);
        }
        dispatcher.DispatchEvent(evt);
    }

    /// <summary>
    /// WebSocket takes priority; a TCP client counts only when no HTTP tunnel is in use. The cast
    /// assumes tcpClient is always an SOLLAVOTcpClient, which is what ConnectTcp creates.
    /// </summary>
    public void KillConnection()
    {
        if (wsClient != null)
            wsClient.Kill();
        else if (tcpClient != null && bbClient == null)
            ((SOLLAVOTcpClient)tcpClient).Kill();
        else
            log.Warn("Connection killing not available in current connection mode ({0})", this.connMode.ToString());
    }


    private void ConnectTcp()
    {
        // A client object is single-use. The field is nulled only by AttemptReconnection or a
        // failed CompleteReconnection, so calling Connect again at any other time throws, whether
        // or not the old socket is still open.
        if (tcpClient != null)
        {
            if (tcpClient.IsConnected)
                throw new InvalidOperationException("An active connection already exists");
            throw new InvalidOperationException("The connection cannot be reused. Please create a new instance");
        }

        tcpClient = new SOLLAVOTcpClient(this);
        tcpClient.AddEventListener(SocketEvent.Connected,    OnTcpConnect);
        tcpClient.AddEventListener(SocketEvent.Disconnected, OnTcpDisconnect);
        tcpClient.AddEventListener(SocketEvent.DataReceived, OnTcpData);
        tcpClient.AddEventListener(SocketEvent.Error,        OnTcpError);
        tcpClient.Connect(ConfigData.Host, ConfigData.Port, ConfigData.TcpConnectionTimeout);
    }

    private void ConnectBlueBox()
    {
        if (bbClient != null)
        {
            if (bbClient.IsConnected)
                throw new InvalidOperationException("An active connection already exists");
            throw new InvalidOperationException("The connection cannot be reused. Please create a new instance");
        }

        bbClient = new BlueBoxClient(this);
        bbClient.AddEventListener(BlueBoxEvent.CONNECTED,     OnBBConnect);
        bbClient.AddEventListener(BlueBoxEvent.DISCONNECTED,  OnBBDisconnect);
        bbClient.AddEventListener(BlueBoxEvent.DATA_RECEIVED, OnBBData);
        bbClient.AddEventListener(BlueBoxEvent.ERROR,         OnBBError);
        bbClient.PollSpeed = ConfigData.BlueBox.PollingRate;

        var host = ConfigData.Host;
        // The tunnel port follows the BlueBox UseHttps flag, not UseSSL: UseHttps true picks
        // HttpsPort, false picks HttpPort.
        var port = ConfigData.BlueBox.UseHttps ? ConfigData.HttpsPort : ConfigData.HttpPort;
        if (log.IsDebugEnabled)
            log.Debug("Connecting via HTTP tunnel -> {0}:{1}", host, port);

        bbClient.Connect(host, port);
    }

    private void ConnectWebSocket()
    {
        if (wsClient != null)
        {
            if (wsClient.IsConnected)
                throw new InvalidOperationException("An active connection already exists");
            throw new InvalidOperationException("The connection cannot be reused. Please create a new instance");
        }

        // Unlike TCP, the WebSocket client comes from ServiceProvider, and both its secure flag
        // and its port follow UseSSL.
        wsClient           = ServiceProvider.GetWebSocketClient(this);
        wsClient.UseWSS = ConfigData.UseSSL;
        wsClient.AddEventListener(SocketEvent.Connected,    OnWSConnect);
        wsClient.AddEventListener(SocketEvent.Disconnected, OnWSDisconnect);
        wsClient.AddEventListener(SocketEvent.DataReceived, OnWSData);
        wsClient.AddEventListener(SocketEvent.Error,        OnWSError);

        var host = ConfigData.Host;
        var port = ConfigData.UseSSL ? ConfigData.HttpsPort : ConfigData.HttpPort;
        if (log.IsDebugEnabled)
            log.Debug("Connecting via WebSocket -> {0}:{1}", host, port);

        wsClient.Connect(host, port, ConfigData.TcpConnectionTimeout);
    }

    public void ConnectUdp(string udpHost, int udpPort)
    {
        // Only one UDP client may exist; OnUdpDisconnect nulls the field, after which this method
        // can be called again.
        if (udpClient != null)
            throw new InvalidOperationException("A UDP client instance already exists");

        udpClient = new SOLLAVOUdpClient(this);
        udpClient.AddEventListener(SocketEvent.DataReceived, OnUdpData);
        udpClient.AddEventListener(SocketEvent.Disconnected, OnUdpDisconnect);
        udpClient.Connect(udpHost, udpPort);
    }


    private void NotifyConnectionError(string errMessage)
    {
        var evtArgs = new Dictionary<string, object>
        {
            { EventParam.Success, false },
            { EventParam.ErrorMessage, errMessage }
        };
        var evt = new BitSwarmEvent(BitSwarmEvent.CONNECT, evtArgs);
        dispatcher.DispatchEvent(evt);
    }

    /// <summary>
    /// manage random disconnection
    /// </summary>
    private void HandleDisconnectionEvent(ApiEvent evt)
    {
        // Reconnection is tried only for an UNKNOWN reason, a positive ReconnectionSeconds and a
        // mode other than HTTP; any other reason, such as MANUAL, is forwarded as a final
        // disconnect.
        var reason = (string)evt.GetParam(EventParam.DisconnectionReason)!;
        if (reason == ClientDisconnectionReason.UNKNOWN &&
            connSettings.ReconnectionSeconds > 0 &&
            connMode != ConnectionMode.HTTP)
        {
            AttemptReconnection();
        }
        else
        {
            // UDP is closed only on a final disconnect and is left open during a retry cycle.
            if (udpClient is { IsConnected: true })
                udpClient.Disconnect();

            // The DISCONNECT event, with its reason, goes to listeners unchanged.
            dispatcher.DispatchEvent(evt);
        }
    }


    public void InitCrypto()
    {
        // Each call builds a new initializer, whose constructor throws if a key is already stored;
        // the result arrives later as INIT_CRYPTO through OnCryptoInit.
        cryptoInitializer = new CryptoInitializer(this);
        cryptoInitializer.Dispatcher.AddEventListener(CryptoEvent.INIT, OnCryptoInit);
        cryptoInitializer.Init();
    }

    private void AttemptReconnection()
    {
        if (connSettings.ReconnectionSeconds <= 0)
            throw new InvalidOperationException("Reconnection is not enabled in the current Zone");

        // Both stream clients are torn down and nulled, so the Connect call below passes the
        // single-use guard and builds a fresh client.
        tcpClient?.Destroy();
        wsClient?.Destroy();
        tcpClient = wsClient = null;

        // CONNECTION_RETRY fires once per cycle, on the first attempt; later attempts reuse the
        // same state and its first-attempt time.
        if (reconState == null)
        {
            DispatchEvent(new BitSwarmEvent(BitSwarmEvent.CONNECTION_RETRY));
            reconState = new ReconnectionState();
        }

        var reconnectionMillis = connSettings.ReconnectionSeconds * 1000;
        // Remaining window in ms, measured from the first attempt. With ReconnectionSeconds 3 and
        // a first attempt 1200 ms ago, timeLeft is 3000 - 1200 = 1800, which is logged as 1 sec
        // because of integer division.
        var timeLeft           = reconState.FirstAttemptTime + reconnectionMillis - DateTimeOffset.Now.ToUnixTimeMilliseconds();

        if (timeLeft > 0)
        {
            log.Info("Reconnection attempt: {0} - Time left: {1} sec", reconState.Counter, timeLeft / 1000);

            // Blocks the calling thread for ReconnectionDelayMillis, 1000 by default, before the
            // next Connect.
            Thread.Sleep(connSettings.ReconnectionDelayMillis);
            Connect();

            // Raised after Connect returns, so the log line above shows 1 for the first attempt, 2
            // for the second, and so on.
            reconState.IncCounter();
        }
        else
        {
            // Window used up: the state is dropped and a DISCONNECT with reason UNKNOWN is
            // dispatched directly, bypassing HandleDisconnectionEvent so that no new cycle starts.
            reconState = null;

            var evtArgs = new Dictionary<string, object>
            {
                { EventParam.DisconnectionReason, ClientDisconnectionReason.UNKNOWN },
                { EventParam.ErrorMessage, "All reconnection attempts failed" }
            };
            DispatchEvent(new BitSwarmEvent(BitSwarmEvent.DISCONNECT, evtArgs));
        }
    }


    private void OnTcpConnect(ApiEvent evt)
    {
        // IsReconnection tells listeners whether this connect ends a retry cycle rather than being
        // a first connection.
        var args = new Dictionary<string, object>
        {
            { EventParam.Success, true },
            { SysParam.IsReconnection, IsReconnecting }
        };
        DispatchEvent(new BitSwarmEvent(BitSwarmEvent.CONNECT, args));
    }

    private void OnTcpDisconnect(ApiEvent evt)
    {
        // The event is rewrapped with the socket's params, which must carry the disconnection
        // reason that HandleDisconnectionEvent casts and reads.
        HandleDisconnectionEvent(new BitSwarmEvent(BitSwarmEvent.DISCONNECT, evt.Params));
    }

    private void OnTcpData(ApiEvent evt)
    {
        try
        {
            // Exceptions from the IOHandler are logged as warnings and swallowed here, so they do
            // not propagate into the TCP client's event dispatch.
            ioHandler?.OnDataRead((byte[])evt.GetParam(EventParam.Data)!, TransportType.TCP);
        }
        catch (Exception e)
        {
            log.Exception(LogLevel.WARN, "TCP Read Error", e);
        }
    }

    private void OnTcpError(ApiEvent evt)
    {
        // During a retry cycle the error counts as a failed attempt. Otherwise, if the HTTP tunnel
        // is enabled, the client switches connMode to HTTP and connects again. Only when neither
        // applies is a failed CONNECT reported.
        if (IsReconnecting)
            AttemptReconnection();
        else if (ConfigData.BlueBox.IsActive)
        {
            connMode = ConnectionMode.HTTP;
            Connect();
        }
        else
            NotifyConnectionError((string)evt.GetParam(EventParam.ErrorMessage)!);
    }

    private void OnBBConnect(ApiEvent evt)
    {
        // The tunnel's connect params are passed on as given, while TCP and WebSocket build their
        // own.
        DispatchEvent(new BitSwarmEvent(BitSwarmEvent.CONNECT, evt.Params));
    }

    private void OnBBDisconnect(ApiEvent evt)
    {
        HandleDisconnectionEvent(new BitSwarmEvent(BitSwarmEvent.DISCONNECT, evt.Params));
    }

    private void OnBBData(ApiEvent evt)
    {
        try
        {
            var data = (ByteBuffer)evt.GetParam(EventParam.Data)!;
            // Tunnel data is unwrapped from its ByteBuffer and labelled TCP, like socket data.
            ioHandler?.OnDataRead(data.Array(), TransportType.TCP);
        }
        catch (Exception e)
        {
            log.Exception(LogLevel.WARN, "Bluebox Data Error", e);
        }
    }

    private void OnBBError(ApiEvent evt)
    {
        // The tunnel has no retry or fallback, so errors are reported at once as a failed CONNECT.
        NotifyConnectionError((string)evt.GetParam(EventParam.ErrorMessage)!);
    }

    private void OnWSConnect(ApiEvent evt)
    {
        var args = new Dictionary<string, object>
        {
            { EventParam.Success, true },
            { SysParam.IsReconnection, IsReconnecting }
        };
        DispatchEvent(new BitSwarmEvent(BitSwarmEvent.CONNECT, args));
    }

    private void OnWSDisconnect(ApiEvent evt)
    {
        HandleDisconnectionEvent(new BitSwarmEvent(BitSwarmEvent.DISCONNECT, evt.Params));
    }

    private void OnWSData(ApiEvent evt)
    {
        try
        {
            // WebSocket data also enters the IOHandler labelled TCP.
            ioHandler?.OnDataRead((byte[])evt.GetParam(EventParam.Data)!, TransportType.TCP);
        }
        catch (Exception e)
        {
            log.Exception(LogLevel.WARN, "TCP Read Error", e);
        }
    }

    private void OnWSError(ApiEvent evt)
    {
        // Same as the TCP error path, but without the HTTP tunnel fallback.
        if (IsReconnecting)
            AttemptReconnection();
        else
            NotifyConnectionError((string)evt.GetParam(EventParam.ErrorMessage)!);
    }

    private void OnUdpData(ApiEvent evt)
    {
        try
        {
            // The transport type comes from the event, so the UDP client decides which UDP variant
            // the bytes are tagged with.
            ioHandler?.OnDataRead((byte[])evt.GetParam(EventParam.Data)!, (TransportType)evt.GetParam(EventParam.TxType)!);
        }
        catch (Exception e)
        {
            log.Exception(LogLevel.WARN, "UDP Read Error", e);
        }
    }

    private void OnUdpDisconnect(ApiEvent evt)
    {
        // Destroying and nulling the client allows ConnectUdp to be called again later.
        udpClient?.Destroy();
        udpClient = null;

        dispatcher.DispatchEvent(new BitSwarmEvent(BitSwarmEvent.UDP_DISCONNECT, evt.Params));
    }

    private void OnCryptoInit(ApiEvent evt)
    {
        dispatcher.DispatchEvent(new BitSwarmEvent(BitSwarmEvent.INIT_CRYPTO, evt.Params));
    }


    public void Send(IRequest request)
    {
        // When no UDP connection is up, a UDP request is switched to TCP if UseTcpFallback is set,
        // or else dropped with a warning; a request whose Id is UdpInit is exempt from this check.
        var send = true;

        // Make sure the client has a UDP connection
        if (request.Transport.IsUDP() && !IsUdpConnected && request.Id != BaseRequest.UdpInit)
        {
            // TCP fallback for geographic regions with problems using UDP
            if (ConfigData.UseTcpFallback)
                request.Transport = TransportType.TCP;
            else // Don't send and log warning
                send = false;
        }

        if (send)
        {
            // With no IOHandler yet, the request is skipped without any warning.
            ioHandler?.Codec.OnPacketWrite(request);
        }
        else
        {
            log.Warn("Can't send UDP request without an active UDP connection: " + request);
        }
    }

    public int MaxMessageSize
    {
        get => connSettings.MaxMessageSize;
        set => connSettings.MaxMessageSize = value;
    }

    public void WriteToSocket(byte[] byteData, TransportType txType)
    {
        switch (txType)
        {
            case TransportType.TCP:
                // TCP traffic goes to a connected HTTP tunnel first; otherwise it goes to
                // SocketClient, which is the TCP client if present and the WebSocket client if
                // not.
                if (bbClient is { IsConnected: true })
                    bbClient.Send(ByteBuffer.Wrap(byteData));
                else if (SocketClient == null)
                    log.Warn("Can't send request: TCP connection unavailable");
                else
                    SocketClient.Write(byteData);
                break;

            case var udpType when udpType.IsUDP():
                // Plain UDP is written without a type until IsUdpInited is set; after that, and
                // for any other UDP variant, the type is passed along.
                if (udpClient == null)
                    log.Warn("Can't send request: UDP connection unavailabl");
                else if (txType == TransportType.UDP && !udpClient.IsUdpInited)
                    udpClient.Write(byteData);
                else
                    udpClient.Write(byteData, txType);
                break;

            default:
                log.Warn($"Unsupported transport type: {txType}");
                break;
        }
    }

    public void Disconnect()
    {
        Disconnect(ClientDisconnectionReason.MANUAL);
    }

    public void Disconnect(string reason)
    {
        try
        {
            // The throw on an already disconnected client still runs the finally block, so UDP is
            // disconnected in either case.
            if (!IsConnected)
                throw new InvalidOperationException("Client is already disconnected");

            // HTTP mode closes the tunnel; every other mode closes SocketClient, which may be the
            // TCP or the WebSocket client.
            if (connMode == ConnectionMode.HTTP)
                bbClient?.Disconnect(reason);
            else
                SocketClient?.Disconnect(reason);
        }
        finally
        {
            // Also disconnect UDP
            udpClient?.Disconnect();
        }
    }

    public void DisconnectUdp()
    {
        udpClient?.Disconnect();
    }

    public EventDispatcher Dispatcher                     => dispatcher;
    /// <summary>
    /// Reports Disconnected when neither a TCP nor a WebSocket client exists; the HTTP tunnel's
    /// state is not reflected here.
    /// </summary>
    public SocketState     ConnectionState         => SocketClient?.SocketState ?? SocketState.Disconnected;
    public ConnSettings    ConnSettings            => connSettings;
    public ConnectionMode  ConnectionMode          => connMode;
    public ConfigData      ConfigData              => elneRen.Config;
    public ElneRen        ElneRen                => elneRen;
    public IOHandler?      IOHandler                => ioHandler;
    /// <summary>
    /// Turns true once CryptoInitializer stores a key through the CryptoKey setter.
    /// </summary>
    public bool            UseEncryption           => cryptoKey != null;
    public CryptoKey?      CryptoKey
    {
        get => cryptoKey;
        set => cryptoKey = value;
    }
    /// <summary>
    /// When a BlueBox client exists, its state alone decides the result, even if a socket client is
    /// also set.
    /// </summary>
    public bool            IsConnected             => bbClient != null ? bbClient.IsConnected : SocketClient is { IsConnected: true };
    public bool            IsUdpConnected          => udpClient is { IsConnected: true };
    public NetDebugLevel   NetDebugLevel           => ConfigData.NetDebugLevel;
    /// <summary>
    /// True while a state created by AttemptReconnection is held, since that state starts out
    /// pending.
    /// </summary>
    public bool            IsReconnecting          => reconState is { IsPending: true };

    public IController? GetController(int ctrlId) => controllersById.TryGetValue(ctrlId, out var controller) ? controller : null;

    private void DispatchEvent(BitSwarmEvent evt)
    {
        dispatcher.DispatchEvent(evt);
    }

    private void InitControllers()
    {
        // Each controller is registered under its own Id; a duplicate id makes AddController throw
        // during Init.
        var sysController = new SystemController(this);
        var extController = new ExtensionController(this);
        var audioController = new AudioController(this);

        AddController(sysController.Id, sysController);
        AddController(extController.Id, extController);
        AddController(audioController.Id, audioController);
    }

    private void AddController(int id, IController? controller)
    {
        if (controller == null)
            throw new InvalidOperationException("Controller is null");

        if (controllersById.ContainsKey(id))
            throw new InvalidOperationException("A controller with id: " + id + " already exists");

        controllersById.Add(id, controller);
    }

    internal ISocketClient? SocketClient
    {
        get
        {
            // When both fields are set, TCP takes precedence over WebSocket.
            if (tcpClient != null)
                return tcpClient;

            if (wsClient != null)
                return wsClient;

            return null;
        }
    }
}
