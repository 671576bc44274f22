/*
 * Client entry point that owns a BitSwarmClient socket layer, turns its low-level events into
 * public SOLLAVOEvents, and keeps per-session state such as the session token, local user, join
 * flag and the room, user, buddy and audio managers. Connect validates the config and opens the
 * socket. OnSocketConnect then sends a handshake and HandleHandShake reads the reply. A CONNECTION
 * event then fires at once, or after OnInitCrypto when SSL runs over TCP. Requests go through
 * Send, which refuses them until IsConnected holds. Events are dispatched immediately or, in
 * ThreadSafeMode, queued until ProcessEvents drains them; disconnection paths end in ShutdownApi,
 * which resets state after a short delay.
 */
namespace Zaltara.Client;

using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.IO.WebSocket;
using Zaltara.Client.BitSwarm.Rdp.Core;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Managers.Audio;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;
using Zaltara.Client.Util.Monitor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

public class ElneRen : IDispatchable
{
    /// <summary>
    /// Bounds shared by every port check in ValidateAndSetConfig; both ends are accepted, so 0 and
    /// 65535 pass and 65536 fails.
    /// </summary>
    private static readonly int MIN_PORT_VALUE = 0;
    private static readonly int MAX_PORT_VALUE = 65535;
    /// <summary>
    /// Built once from the two bounds, giving the text "Valid range is 0..65535" that is appended
    /// to each port error.
    /// </summary>
    private static readonly String PORT_VALID_RANGE = string.Format("Valid range is {0}..{1}", MIN_PORT_VALUE, MAX_PORT_VALUE);
    /// <summary>
    /// Separates platform id from version in clientDetails; SetClientDetails turns it into a space
    /// inside either part, so the result holds exactly one separator.
    /// </summary>
    private static readonly char CLIENT_TYPE_SEPARATOR = ':';

    private readonly ILogger log;
    /// <summary>
    /// ToString yields 3.1.2_beta for the public Version property, while the handshake sends only
    /// the Canonical form 3.1.2.
    /// </summary>
    private readonly ApiVersion version = new(3, 1, 2, "beta");

    // Fully event driven, all controllers are decoupled
    private readonly EventDispatcher dispatcher;

    // Make sure client-server handshake has been performed before allowing to send any request
    // Login is not required for handshake to be complete
    private volatile bool isHandshakeComplete;
    /// <summary>
    /// Set by OnSocketConnect for SSL over WebSocket or by OnInitCrypto after a successful TCP
    /// crypto setup, and cleared by ShutdownApi. Volatile because socket callbacks and caller
    /// threads both read it.
    /// </summary>
    private volatile bool isEncryptionComplete;
    /// <summary>
    /// Raised by Send before a JoinRoomRequest goes out so a second join is refused; Send lowers it
    /// when the join fails locally, and ResetState lowers it on logout or shutdown.
    /// </summary>
    private volatile bool isJoining;

    // The session id is saved localy until a disconnection happens.
    // It is reused to attempt a reconnection without going through the whole login / role logic
    private string sessionToken;
    /// <summary>
    /// Copied from the handshake reply; SetupAudioManager creates an audio manager only when it is
    /// true.
    /// </summary>
    private bool isAudioStreamingEnabled;

    // Config
    private ConfigData cfgData;

    // The local user object
    private User mySelf;

    // The last joined room, used to verify if a room join response should be
    // dispatched because of a room join or a room change event
    private Room lastJoinedRoom;

    // Various object managers
    private BaseRoomManager roomManager;
    private BaseUserManager userManager;
    private BaseBuddyManager buddyManager;
    private IBaseAudioManager audioManager;

    // Optional monitors
    private ILagMonitor lagMonitor;

    private readonly BitSwarmClient bitSwarm;
    /// <summary>
    /// Holds events only in ThreadSafeMode; DispatchEvent fills it from any thread and
    /// ProcessEvents empties it on the caller's thread.
    /// </summary>
    private readonly ConcurrentQueue<ApiEvent>  eventsQueue;
    
    // Connected node unique identifier
    private string nodeId;

    /// <summary>
    /// Sent with every handshake; SetClientDetails can replace it only while not connected.
    /// </summary>
    private string clientDetails = ServiceProvider.DefaultClientDetails;

    /// <summary>
    /// Order matters: the dispatcher and queue exist before the socket layer that reports into
    /// them, Init runs before listeners are attached, and ResetState runs last so the user, room
    /// and buddy managers are set from construction on.
    /// </summary>
    public ElneRen()
    {
        this.log = ServiceProvider.GetLogger(GetType());

        this.cfgData = new ConfigData();

        this.dispatcher = new EventDispatcher(this);
        this.eventsQueue = new ConcurrentQueue<ApiEvent>();

        this.bitSwarm = new BitSwarmClient(this);

        // The IO handler is built over the same bitSwarm instance that is then initialised with
        // it.
        var config = new ClientCoreConfig(new SFSIOHandler(this.bitSwarm));
        this.bitSwarm.Init(config);

        // Socket-level events are translated into public SOLLAVOEvents by the handlers below.
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.CONNECT, this.OnSocketConnect);
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.DISCONNECT, this.OnSocketDisconnect);
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.CONNECTION_RETRY, this.OnSocketConnectionRetry);
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.CONNECTION_RESUME, this.OnSocketConnectionResume);
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.UDP_CONNECT, this.OnUdpInit);
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.UDP_DISCONNECT, this.OnUdpDisconnect);
        this.bitSwarm.Dispatcher.AddEventListener(BitSwarmEvent.INIT_CRYPTO, this.OnInitCrypto);

        this.ResetState();
    }

    /// <returns>The Logger of the client API</returns>
    public ILogger Logger => this.log;

    /// <returns>The version of the API in string format</returns>
    public string Version => this.version.ToString();

    /// <returns>The config object of the API</returns>
    public ConfigData Config => this.cfgData;

    /// <returns>The secure user session token</returns>
    public string SessionToken => this.sessionToken;

    public User MySelf { get => this.mySelf; internal set => this.mySelf = value; }
    public Room LastJoinedRoom { get => this.lastJoinedRoom; internal set => this.lastJoinedRoom = value; }

    public IRoomManager RoomManager => this.roomManager;
    public IUserManager UserManager => this.userManager;
    public IBuddyManager BuddyManager => this.buddyManager;
    /// <summary>
    /// Null until SetupAudioManager builds one; the cast to the public interface is applied on each
    /// read.
    /// </summary>
    public IAudioManager AudioManager => (IAudioManager)this.audioManager;

    public string ConnectionMode
    {
        get { return this.bitSwarm.ConnectionMode.ToString(); }
    }

    public string HttpUploadURI
    {
        get
        {
            // Needs both a connection and a logged-in user, because the path embeds the session
            // token of that session.
            if (!this.IsConnected || this.mySelf == null) 
                return null;

            // With UseSSL set, IsConnected has already required encryption to be complete here, so
            // that case yields https and HttpsPort.
            var prot = this.isEncryptionComplete ? "https" : "http";
            var port = this.isEncryptionComplete ? this.cfgData.HttpsPort : this.cfgData.HttpPort;
            var path = "/WebServices/SOLLAVOFileUpload?sessHashId=" + this.sessionToken;
            return string.Format("{0}://{1}:{2}{3}", prot, this.cfgData.Host, port, path);
        }
    }

    /// <summary>
    /// Example: with UseSSL on a TCP socket, after the handshake but before OnInitCrypto succeeds,
    /// the socket is up and the handshake flag is set, yet this stays false, so Send still refuses
    /// requests.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            // Determine connection status, including optional SSL/WS encryption
            return this.bitSwarm.IsConnected && this.isHandshakeComplete && (!this.cfgData.UseSSL || this.isEncryptionComplete);
        }
    }

    public bool IsUdpConnected => this.bitSwarm.IsUdpConnected;

    public long UdpRtxRate => RDPTransport.GetRtxPercent();
    
    public string NodeId 
    {
        // Hidden while disconnected, because ShutdownApi leaves the field itself as it is.
        get { return this.IsConnected ? this.nodeId : null; }
        internal set { this.nodeId = value; }
    }

    /// <returns>The list of joined rooms</returns>
    public IList<Room> GetJoinedRooms()
        => this.roomManager.GetJoinedRooms();

    /// <param name="platformId">What kind of platform is this client being build for.</param>
    /// <param name="version">Version of the client.</param>
    public void SetClientDetails(string platformId, string version)
    {
        // Details travel in the handshake, so a change after connecting could not take effect and
        // is ignored with a warning.
        if (this.IsConnected)
        {
            this.log.Warn("SetClientDetails must be called before the connection is started");
            return;
        }

        // Example: platform "Mobile:Beta" and version "2.0" give "Mobile Beta:2.0"; a null
        // platform gives ":2.0", and a null version leaves the text ending in the separator.
        this.clientDetails = (platformId != null ? platformId.Replace(CLIENT_TYPE_SEPARATOR, ' ') : "") + CLIENT_TYPE_SEPARATOR;
        this.clientDetails += version != null ? version.Replace(CLIENT_TYPE_SEPARATOR, ' ') : "";
    }

    /// <summary>
    /// Outside ThreadSafeMode it returns at once, since DispatchEvent then delivers events directly
    /// and nothing is queued.
    /// </summary>
    public void ProcessEvents()
    {
        // Manually handle the dispatch of events
        // QUEUING MODE: no data processing happens, while async notifications are stored into a queue.
        // Invoke this method to read and dispatch out them.
        // This is useful to sinchronize multi-threading and avoid concurrency issues (OnUpdate(), OnFixedUpdate())
        if (!this.cfgData.ThreadSafeMode)
            return;
        
        // Pre-process for WebGL specific tasks:
        // - Process all incoming messages
        // - Process incoming audio messages
        if (ServiceProvider.GetPlatform() == Platform.UnityWebGL)
        {
            (this.bitSwarm.SocketClient as BaseWebSocketClient)?.ProcessState();
            // Runs after the WebGL socket pump above and before the drain below, so anything these
            // steps enqueue through DispatchEvent is delivered in this same call.
            audioManager?.ProcessAudioQueue();
            this.lagMonitor?.Execute();
        }

        // Drains until the queue is seen empty, so events enqueued by listeners or socket threads
        // during the loop are dispatched in the same call; a failed TryDequeue, when another
        // thread took the item first, is simply skipped.
        while (!this.eventsQueue.IsEmpty)
        {
            if (this.eventsQueue.TryDequeue(out var evt))
            {
                this.dispatcher.DispatchEvent(evt);
            }
        }
    }

    /// <summary>
    /// Attempts a connection to the destination ElneRenServer instance using the default or a custom configuration
    /// </summary>
    /// <param name="cfg">Connection configuration</param>
    /// <exception cref="System.ArgumentException"></exception>
    public void Connect(ConfigData cfg = null)
    {
        // A supplied config must name a zone and replaces the stored one; without it the current
        // config is rechecked with the zone test skipped.
        if (cfg != null)
        {
            this.ValidateAndSetConfig(cfg, true);
        }
        else
        {
            this.ValidateAndSetConfig(this.cfgData, false);
        }

        // Validation throws before this line, so a rejected config does not reach the socket
        // layer.
        this.bitSwarm.Connect();
    }

    /// <summary>
    /// Initiates client disconnection
    /// </summary>
    public void Disconnect()
    {
        this.bitSwarm.Disconnect();
    }

    public void KillConnection()
    {
        this.bitSwarm.KillConnection();
    }

    public void ConnectUdp()
    {
        if (ServiceProvider.GetPlatform() == Platform.UnityWebGL)
            throw new InvalidOperationException("UDP protocol not supported in Unity WebGL");

        if (!this.IsConnected || this.mySelf == null)
            throw new InvalidOperationException("Cannot initialize UDP protocol until the client is connected and logged in");

        var address = this.cfgData.Host;
        var port = this.cfgData.UdpPort;

        // Any proxy port of 0 or more sends UDP to the loopback address on that port instead of
        // the configured host and UDP port.
        if (this.cfgData.UdpProxyPort > -1)
        {
            address = "127.0.0.1";
            port = this.cfgData.UdpProxyPort;
        }

        this.bitSwarm.ConnectUdp(address, port);
    }

    public void DisconnectUdp()
    {
        this.bitSwarm.DisconnectUdp();
    }

    /// <summary>
    /// Sends an API request to the SOLLAVO2X server
    /// </summary>
    /// <param name="request">Request to send</param>
    public void Send(IClientRequest request)
    {
        // The cast means any IClientRequest passed in must also be a BaseRequest; otherwise
        // InvalidCastException is thrown here, outside the private overload's error handling.
        this.Send((BaseRequest)request);
    }

    /// <summary>
    /// Enables monitoring for connection quality
    /// </summary>
    /// <param name="enable">If true, monitoring is activated</param>
    /// <param name="interval">Time in seconds between two consecutive pings</param>
    /// <param name="queueSize">Number of last measurement which will be stored</param>
    public void EnableLagMonitor(bool enable, int interval = 4, int queueSize = 10)
    {
        // A logged-in user is required; calling earlier only logs a warning.
        if (mySelf == null)
        {
			log.Warn("Lag Monitoring requires that you areconnected and logged in a Zone first");
            return;
        }
        
        if(enable)
        {
            // A running monitor is kept, so a new interval or queue size has no effect until the
            // monitor is disabled first.
            if(this.lagMonitor != null)
                return;
            
            this.lagMonitor = ServiceProvider.GetLagMonitor(this, interval, queueSize);
            this.lagMonitor.Start();
        }
        else
        {
            this.lagMonitor?.Stop();
            this.lagMonitor = null;
        }
    }

    public void AddEventListener(string eventType, EventListenerDelegate listener)
        => this.dispatcher.AddEventListener(eventType, listener);

    public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        => this.dispatcher.RemoveEventListener(eventType, listener);

    public void RemoveAllEventListeners()
        => this.dispatcher.RemoveAllEventListeners();

    /// <summary>
    /// Explicit interface member that throws; listeners are managed through the public methods
    /// above, which forward to the private dispatcher.
    /// </summary>
    EventDispatcher IDispatchable.Dispatcher => throw new NotSupportedException();

    /**
     * ==========================================
     * INTERNALS
     */
    internal BitSwarmClient BitSwarm => this.bitSwarm;

    internal bool IsJoining { get => this.isJoining; set => this.isJoining = value; }
    internal bool IsAudioStreamingEnabled => isAudioStreamingEnabled;
    internal BaseBuddyManager BaseBuddyManager => this.buddyManager;
    internal BaseRoomManager BaseRoomManager => this.roomManager;
    internal BaseUserManager BaseUserManager => this.userManager;
    internal IBaseAudioManager BaseAudioManager => this.audioManager;

    // Use from subsystems
    internal bool HasEventListener(string eventType)
        => this.dispatcher.HasEventListener(eventType);

    internal void SetupAudioManager(ISFSObject settings)
    {
        // Depends on the flag read in HandleHandShake, so it has effect only after a handshake
        // that enabled audio streaming.
        if(this.isAudioStreamingEnabled)
            this.audioManager = ServiceProvider.GetAudioManager(this.cfgData.Audio.UseEmbeddedAudioLib, this.cfgData.Audio.ForceHybridAudioManager, this, settings);
    }

    internal void SetReconnectionSeconds(int seconds)
    {
        this.bitSwarm.ConnSettings.ReconnectionSeconds = seconds;
    }

    internal void DispatchEvent(ApiEvent evt)
    {
        // Outside ThreadSafeMode listeners run on whichever thread raised the event; inside it
        // they run later on the thread that calls ProcessEvents.
        if (!this.cfgData.ThreadSafeMode)
            this.dispatcher.DispatchEvent(evt);
        else
            this.eventsQueue.Enqueue(evt);
    }

    internal ILagMonitor LagMonitor => this.lagMonitor;

    /**
     * ==============================
     * Protocol handshake
     */
    internal void HandleHandShake(ISFSObject obj)
    {
        // Reconnection
        if (obj.ContainsKey(HandshakeRequest.KEY_RECONNECTION_TOKEN))
        {
            // The key's presence marks a reconnection reply; its boolean value tells the socket
            // layer whether the server resumed the session, and the token read next replaces the
            // stored one.
            var reconnectionSuccess = obj.GetBool(HandshakeRequest.KEY_RECONNECTION_TOKEN).Value;
            this.sessionToken = obj.GetString(HandshakeRequest.KEY_SESSION_TOKEN);
            bitSwarm.CompleteReconnection(reconnectionSuccess);
            return;
        }

        // Handshake error
        if(obj.ContainsKey(BaseRequest.KEY_ERROR_CODE))
        {
            var errCode = obj.GetShort(BaseRequest.KEY_ERROR_CODE).Value;
            var errParams = obj.GetStringArray(BaseRequest.KEY_ERROR_PARAMS).ToArray();
            string errMessage = SOLLAVOErrorCodes.GetErrorMessage(errCode, errParams);

            var evtParams = new Dictionary<string, object>() {
                { EventParam.Success, false },
                { EventParam.ErrorMessage, errMessage },
                { EventParam.ErrorCode, errCode }
            };
            // Listeners get a failed CONNECTION event first; the disconnect that follows uses
            // CONNECT_FAILURE, so OnSocketDisconnect skips CONNECTION_LOST and only shuts the API
            // down.
            this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION, evtParams));

            if (this.bitSwarm.IsConnected) {
                this.bitSwarm.Disconnect(ClientDisconnectionReason.CONNECT_FAILURE);
            }
            return;
        }

        // Handshake OK
        this.isHandshakeComplete = true;
        this.sessionToken = obj.GetString(HandshakeRequest.KEY_SESSION_TOKEN);

        // Server-chosen compression threshold and maximum message size are copied into the socket
        // layer's settings.
        this.bitSwarm.ConnSettings.CompressionThreshold = (int)obj.GetInt(HandshakeRequest.KEY_COMPRESSION_THRESHOLD);
        this.bitSwarm.MaxMessageSize = (int)obj.GetInt(HandshakeRequest.KEY_MAX_MESSAGE_SIZE);

        this.isAudioStreamingEnabled = (bool)obj.GetBool(HandshakeRequest.KEY_AUDIO_STREAMING_ENABLED);

        if(this.log.IsDebugEnabled)
        {
            this.log.Debug("Handshake response: ct => {0}", this.bitSwarm.ConnSettings.CompressionThreshold);
        }

        // If encryption is needed start crypto initialization without firing a CONNECTION event
        // as we are not yet ready to handle client code logic until this happens.
        if (this.cfgData.UseSSL && !this.cfgData.UseWebSocket)
        {
            // Only SSL over TCP comes here, and its CONNECTION event waits for OnInitCrypto; SSL
            // over WebSocket was already marked encrypted in OnSocketConnect, so it takes the
            // branch below.
            this.bitSwarm.InitCrypto();
        }
        else
        {
            // Otherwise dispatch the event right away
            var evtParams = new Dictionary<string, object>() { { EventParam.Success, true } };
            this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION, evtParams));
        }
    }

    /**
     * ==============================
     * Logout operations
     */
    internal void HandleLogout(ISFSObject obj)
    {
        // State is reset before the event fires, so LOGOUT listeners already see no local user, no
        // lag monitor and fresh managers.
        this.ResetState();
        var evtParams = new Dictionary<string, object>() {
            { EventParam.ZoneName, obj.GetShortString(LogoutRequest.KEY_ZONE_NAME) }
        };
        this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.LOGOUT, evtParams));
    }

    /// <summary>
    /// The attributes tell nullable analysis that the three managers are set, letting the
    /// constructor rely on this call.
    /// </summary>
    [MemberNotNull(nameof(userManager))]
    [MemberNotNull(nameof(roomManager))]
    [MemberNotNull(nameof(buddyManager))]
    private void ResetState()
    {
        // Called from the constructor, HandleLogout and ShutdownApi; it keeps the session token
        // and handshake flags, which only ShutdownApi clears.
        this.lagMonitor?.Stop();
        this.lagMonitor = null;

        this.userManager = new SOLLAVOGlobalUserManager(this);
        this.roomManager = new SOLLAVORoomManager(this);
        this.buddyManager = new SOLLAVOBuddyManager(this);

        this.audioManager?.Destroy();
        this.audioManager = null;

        this.isJoining = false;
        this.lastJoinedRoom = null;
        this.mySelf = null;
    }

    private void ShutdownApi()
    {
        // The monitor stops at once while the rest runs on a continuation after 500 ms, off the
        // calling thread, so a CONNECTION or CONNECTION_LOST event raised just before can still
        // reach listeners, in ThreadSafeMode only if ProcessEvents runs within that window.
        this.lagMonitor?.Stop();

        // Give a little time for cleanup operations
        Task.Delay(500).ContinueWith(t =>
        {
            this.sessionToken = null;
            this.isHandshakeComplete = false;
            this.isEncryptionComplete = false;
            this.ResetState();

            // Removes the caller's listeners too, so after a disconnect they must be added again
            // before the next Connect.
            this.dispatcher.RemoveAllEventListeners();
        });
    }

    /**
     * Invalid config parameters will throw an ArgumentException
     */
    private void ValidateAndSetConfig(ConfigData cfgData, bool includeZone = true)
    {
        // Host and zone must be non-empty and each port must lie in 0..65535; for example a
        // UdpPort of 70000 throws with the range text appended.
        if (cfgData.Host == null || cfgData.Host.Length == 0)
            throw new ArgumentException("Invalid host name / IP address in configuration");

        if (cfgData.Port < MIN_PORT_VALUE || cfgData.Port > MAX_PORT_VALUE)
            throw new ArgumentException("Invalid TCP port in configuration. " + PORT_VALID_RANGE);


        if (cfgData.UdpPort < MIN_PORT_VALUE || cfgData.UdpPort > MAX_PORT_VALUE)
            throw new ArgumentException("Invalid UDP port in configuration. " + PORT_VALID_RANGE);

        if (cfgData.HttpPort < MIN_PORT_VALUE || cfgData.HttpPort > MAX_PORT_VALUE)
            throw new ArgumentException("Invalid HTTP port in configuration. " + PORT_VALID_RANGE);

        if (cfgData.HttpsPort < MIN_PORT_VALUE || cfgData.HttpsPort > MAX_PORT_VALUE)
            throw new ArgumentException("Invalid HTTPS port in configuration. " + PORT_VALID_RANGE);

        // Unsafe SSL is allowed only when the host resolves to loopback or to an address of an
        // active local interface, which IsLocalIpAddress checks with a DNS lookup.
        if(cfgData.UseSSL && cfgData.AllowUnsafeSSL && !IsLocalIpAddress(cfgData.Host))
            throw new ArgumentException("Unsafe SSL can only be used for local testing");
       
		if(includeZone) {
			if (cfgData.Zone == null || cfgData.Zone.Length == 0)
				throw new ArgumentException("Invalid Zone name in configuration");
		}

        // Reached only when all checks pass, so a rejected config leaves the previous one in
        // place.
        this.cfgData = cfgData;
    }
    
    /// <summary>
    /// A name whose DNS lookup throws SocketException counts as non-local; otherwise a single
    /// resolved address that is loopback or matches a unicast address of an interface that is up
    /// makes it local.
    /// </summary>
    private bool IsLocalIpAddress(string host)
    {
        System.Net.IPAddress[] hostIPs;
        try 
        {
            hostIPs = System.Net.Dns.GetHostAddresses(host);
        } 
        catch (System.Net.Sockets.SocketException)
        {
            return false;
        }
 
        var localIPs = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
            .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
            .Select(ua => ua.Address)
            .ToHashSet();
 
        foreach (var hostIP in hostIPs)
        {
            if (System.Net.IPAddress.IsLoopback(hostIP))
                return true;

            if(localIPs.Contains(hostIP))
                return true;
        }

        return false;
    }

    private void Send(BaseRequest request)
    {
        // Requests made before the handshake, or before encryption when SSL is set, are dropped
        // with a warning rather than queued.
        if (!this.IsConnected) {
            this.log.Warn("You are not connected. Request cannot be sent: {0}", request);
            return;
        }

        try
        {
            // Handle object lock for transactioned requests
            if (request is JoinRoomRequest) {
                // Only one join at a time: the flag is raised before Validate and Execute, so
                // those steps and the socket send all run with it set.
                if (this.isJoining) {
                    this.log.Warn("Cannot send a 'JoinRoomRequest' while another JoinRoom transaction is ongoing");
                    return;
                }

                this.isJoining = true;
            }

            request.Validate(this);
            request.Execute(this);

            this.bitSwarm.Send(request.Request);
        }
        catch (SOLLAVOValidationException err)
        {
            // Example: a validation error with two entries logs its message followed by two lines,
            // each starting with a tab and a dash.
            var message = err.Message;
            foreach (var errorMessage in err.Errors)
            {
                message += "\n\t- " + errorMessage;
            }
            this.log.Warn(message);
            // A join refused before it was sent must not keep the next one waiting.
            if (request is JoinRoomRequest) this.isJoining = false;
        }
        catch (Exception ex)
        {
            this.log.Exception(LogLevel.WARN, ex.Message, ex);
            // So must a join that failed to be sent.
            if (request is JoinRoomRequest) this.isJoining = false;
        }
    }
    
    //==
    // Event handlers
    
    private void OnSocketConnect(ApiEvent evt)
    {
        // A missing Success parameter counts as failure.
        if (((bool?)evt.GetParam(EventParam.Success)).GetValueOrDefault()) {
            if(this.cfgData.UseWebSocket && this.cfgData.UseSSL)
                this.isEncryptionComplete = true;

            // Send Handshake request
            var isReconnection = ((bool?)evt.GetParam(SysParam.IsReconnection)).GetValueOrDefault();
            // A reconnection sends the stored session token so the server can resume the session;
            // a first connection sends none.
            var request = new HandshakeRequest(this.version.Canonical, isReconnection ? this.sessionToken : null, this.clientDetails);
            
            try {
                this.bitSwarm.Send(request.Request);
            } catch (Exception ex) {
                // A failed handshake send is only logged; no CONNECTION event follows from here.
                this.log.Exception(LogLevel.ERROR, "Failed to send Handshake request", ex);
            }
        } else {
            this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION, evt.Params));
            this.ShutdownApi();
        }
    }

    private void OnSocketDisconnect(ApiEvent evt)
    {
        // CONNECT_FAILURE disconnects come from HandleHandShake or OnInitCrypto, which have
        // already sent a failed CONNECTION event, so no CONNECTION_LOST is added.
        if((string)evt.GetParam(EventParam.DisconnectionReason) != ClientDisconnectionReason.CONNECT_FAILURE)
        {
            this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION_LOST, evt.Params));
        }
        this.ShutdownApi();
    }

    /// <summary>
    /// Retry, resume and the UDP handlers below pass the socket layer's parameters on unchanged
    /// under the public event names.
    /// </summary>
    private void OnSocketConnectionRetry(ApiEvent evt)
    {
        this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION_RETRY, evt.Params));
    }

    private void OnSocketConnectionResume(ApiEvent evt)
    {
        this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION_RESUME, evt.Params));
    }

    private void OnUdpInit(ApiEvent evt)
    {
        this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.UDP_CONNECTION, evt.Params));
    }

    private void OnUdpDisconnect(ApiEvent evt)
    {
        this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.UDP_CONNECTION_LOST, evt.Params));
    }

    private void OnInitCrypto(ApiEvent evt)
    {
        if (((bool?)evt.GetParam(EventParam.Success)).GetValueOrDefault()) {
            this.isEncryptionComplete = true;
            // The crypto layer supplies a session token that replaces the one from the handshake.
            this.sessionToken = (string)evt.GetParam(SysParam.SessionToken);
            this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION, evt.Params));
        } else {
            this.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.CONNECTION, evt.Params));
            // Disconnecting with CONNECT_FAILURE lets OnSocketDisconnect shut down without a
            // CONNECTION_LOST event; when the socket is already down, shutdown runs here directly.
            if (this.bitSwarm.IsConnected) {
                this.bitSwarm.Disconnect(ClientDisconnectionReason.CONNECT_FAILURE);
            } else {
                this.ShutdownApi();
            }
        }
    }
}
