/*
 * Runs a connection over HTTP instead of a socket: every exchange is a form POST of a
 * "session|command|base64 data" string to one servlet URL, and each reply comes back as
 * "command|data". Connect posts a connect command, and its reply stores the session id, marks the
 * client connected, dispatches CONNECTED and starts both a poll loop and a watchdog timer. Each
 * poll reply arms the next poll after pollSpeed ms and dispatches DATA_RECEIVED when it carries a
 * payload, while Send posts data through a second HttpClient. Failed requests, an invalid-session
 * reply or a watchdog timeout end in DISCONNECTED, or in ERROR while still connecting. The shared
 * state (socketState, sessId and the two timers) is touched from timer callbacks and HTTP task
 * continuations.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Zaltara.Client.Core;
using Zaltara.Client.Util;
using Zaltara.Client.Logging;

namespace Zaltara.Client.BitSwarm.IO.BBox
{
    class BlueBoxClient : IDispatchable
    {
        #region Private fields		

        /// <summary>
        /// Appended to "host:port/" to form bbUrl, the address every request is posted to.
        /// </summary>
        private static string BB_SERVLET = "WebServices/BlueBox.do";
        /// <summary>
        /// Written in place of a missing session id, command or payload, and a poll reply whose
        /// data equals this text carries no payload.
        /// </summary>
        private static string BB_NULL = "null";

        private static string CMD_CONNECT = "connect";
        private static string CMD_POLL = "poll";
        private static string CMD_DATA = "data";

        /// <summary>
        /// A reply command meaning the server no longer knows the session; it is handled as a lost
        /// connection.
        /// </summary>
        private static string ERR_INVALID_SESSION = "err01";

        /// <summary>
        /// Form field name under which the encoded request string is posted.
        /// </summary>
        private static string SOLLAVO_HTTP = "sollavoHttp";
        private static string SEP = "|";

        /// <summary>
        /// PollSpeed accepts only values from 50 to 5000 ms inclusive; anything outside that range
        /// falls back to 300 rather than to the nearest bound.
        /// </summary>
        private static int MIN_POLL_SPEED = 50;
        private static int MAX_POLL_SPEED = 5000;
        private static int DEFAULT_POLL_SPEED = 300;
        /// <summary>
        /// Seconds, applied as the Timeout of both HttpClients, so a request still unanswered after
        /// 30 s fails with a TaskCanceledException.
        /// </summary>
        private static int HTTP_CONN_TIMEOUT = 30;

        // Just to make sure the polling is really gone
        private static int POLLING_TIMEOUT = 45000;
        /// <summary>
        /// The watchdog runs every 10 s and disconnects once no poll has been sent for more than
        /// POLLING_TIMEOUT ms.
        /// </summary>
        private static int POLL_MONITOR_INTERVAL = 10000;

        private String bbUrl;
        private String sessId;
        private int pollSpeed = DEFAULT_POLL_SPEED;

        /// <summary>
        /// Periodic watchdog created when the connect reply arrives and disposed on any
        /// disconnection.
        /// </summary>
        private Timer timeoutMonitorTask;
        /// <summary>
        /// One-shot timer, recreated for every poll and disposed by the Poll callback it fires.
        /// </summary>
        private Timer pollNextTask;
        /// <summary>
        /// Unix time in ms of the most recent poll send, compared by PollTimeOutMonitor against
        /// POLLING_TIMEOUT.
        /// </summary>
        private long lastPollingTime;

        private readonly EventDispatcher dispatcher;
        private readonly ILogger log;
        private readonly BitSwarmClient bitSwarm;

        private SocketState socketState;

        /// <summary>
        /// reqConnection carries the connect and data commands, pollingConnection only the polls;
        /// both are created by Connect.
        /// </summary>
        private HttpClient reqConnection;
        private HttpClient pollingConnection;

        #endregion

        public BlueBoxClient(BitSwarmClient bitSwarm)
        {
            log = ServiceProvider.GetLogger(GetType());

            this.bitSwarm = bitSwarm;

            // Always true here because the readonly field has no initializer, so each client gets
            // its own dispatcher built with this instance.
            if (dispatcher == null)
                dispatcher = new EventDispatcher(this);

            socketState = SocketState.Disconnected;
        }

        #region IDispatchable interface

        public bool IsConnecting { get { return socketState == SocketState.Connecting; } }
        public bool IsConnected { get { return socketState == SocketState.Connected; } }

        public String SessionId { get { return sessId; } }

        public int PollSpeed
        {
            get
            {
                return pollSpeed;
            }
            set
            {
                // Example: 20 and 6000 both become 300, while 50 and 5000 are kept as given.
                pollSpeed = value >= MIN_POLL_SPEED && value <= MAX_POLL_SPEED ? value : DEFAULT_POLL_SPEED;
            }
        }


        public EventDispatcher Dispatcher
        {
            get
            {
                return dispatcher;
            }
        }


        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            this.dispatcher.AddEventListener(eventType, listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            this.dispatcher.RemoveEventListener(eventType, listener);
        }

        public void RemoveAllEventListeners()
        {
            this.dispatcher.RemoveAllEventListeners();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws while a connection is pending or open; otherwise it builds the URL and both
        /// clients and posts the connect command, and the outcome arrives later in OnHttpResponse
        /// as a CONNECTED or ERROR event.
        /// </summary>
        public void Connect(string host, int port)
        {
            if (IsConnecting)
                throw new InvalidOperationException("A connection attempt is already ongoing");
            else if (IsConnected)
                throw new InvalidOperationException("Already connected");

            // Update state
            socketState = SocketState.Connecting;

            // Build URL
            String protocol = bitSwarm.ConfigData.BlueBox.UseHttps ? "https://" : "http://";
            bbUrl = protocol + host + ":" + port + "/" + BB_SERVLET;

            reqConnection = GetConnection();
            reqConnection.Timeout = TimeSpan.FromSeconds(HTTP_CONN_TIMEOUT);
            reqConnection.BaseAddress = new Uri(bbUrl);

            pollingConnection = GetConnection();
            pollingConnection.Timeout = TimeSpan.FromSeconds(HTTP_CONN_TIMEOUT);
            pollingConnection.BaseAddress = new Uri(bbUrl);

            // Send connection request 
            SendRequest(CMD_CONNECT, null, reqConnection);
        }


        /// <summary>
        /// Requires the Connected state and throws otherwise; an error raised while the request is
        /// being built is only logged, and network failures surface later in OnHttpResponse.
        /// </summary>
        public void Send(ByteBuffer data)
        {
            if (!IsConnected) throw new InvalidOperationException("Cannot send data without being connected first");

            try
            {
                SendRequest(CMD_DATA, data, reqConnection);
            }
            catch (Exception e)
            {
                log.Exception(LogLevel.WARN, "BlueBox send error", e);
            }
        }

        /// <summary>
        /// Throws when already disconnected; otherwise it runs the same teardown as a lost
        /// connection, dispatching DISCONNECTED with the given reason.
        /// </summary>
        public void Disconnect(String reason, String errMessage = null)
        {
            if (socketState == SocketState.Disconnected)
                throw new InvalidOperationException("The BlueBox client is already disconnected");

            HandleConnectionLost(reason, errMessage);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns a new HttpClient, routed through a proxy only when the proxy host is set and its
        /// port is positive.
        /// </summary>
        private HttpClient GetConnection()
        {
            ConfigData connCfg = bitSwarm.ConfigData;

            // Check for proxy details
            if (connCfg.Proxy.Host != null && connCfg.Proxy.Port > 0)
            {
                // The proxy address is given as "host:port", and BypassLocal decides whether local
                // addresses skip the proxy.
                WebProxy proxy = new WebProxy(connCfg.Proxy.Host + ":" + connCfg.Proxy.Port, connCfg.Proxy.BypassLocal);

                HttpClientHandler httpClientHandler = new HttpClientHandler
                {
                    Proxy = proxy,
                    UseProxy = true,
                };

                if (connCfg.Proxy.UserName != null)
                {
                    // Credentials are attached only when a proxy user name is configured.
                    httpClientHandler.Credentials = new NetworkCredential(connCfg.Proxy.UserName, connCfg.Proxy.Password);
                }

                return new HttpClient(httpClientHandler);
            }
            else
            {
                // No proxy
                return new HttpClient();
            }
        }

        /// <summary>
        /// Every HTTP-level failure after connecting is reported with the UNKNOWN disconnection
        /// reason.
        /// </summary>
        private void OnHttpError(String errMessage)
        {
            this.HandleConnectionLost(Zaltara.Client.Util.ClientDisconnectionReason.UNKNOWN, errMessage);
        }

        /// <summary>
        /// Continuation for every POST. Reading task.Result blocks and rethrows a failed or
        /// timed-out request as an AggregateException, which is how network errors reach the catch
        /// below.
        /// </summary>
        private void OnHttpResponse(Task<HttpResponseMessage> task)
        {
            // A reply that arrives after a local disconnection is dropped without any event.
            if (socketState == SocketState.Disconnected)
            {
                //  Connection has been closed locally before the poll was completed
                return;
            }

            try
            {
                // Get data and unwrap them
                String response = task.Result.Content.ReadAsStringAsync().Result;

                if (bitSwarm.ConfigData.BlueBox.Debug) log.Info("BB Incoming: {0}", response);

                // Split response
                string[] resTokens = response.Split(SEP, StringSplitOptions.None);

                // A reply without the separator, such as an error page, fails the request.
                if (resTokens.Length < 2)
                    throw new AggregateException(new HttpRequestException("Invalid BlueBox response: " + response));

                // Example: the reply "connect|abc" gives cmd "connect" and data "abc"; any tokens
                // after the second are ignored.
                String cmd = resTokens[0];
                String data = resTokens[1];

                // ------------------------------
                // Connection established
                // ------------------------------
                if (cmd == CMD_CONNECT)
                {
                    // The session id is stored and is put at the front of every later request by
                    // EncodeRequest.
                    sessId = data;
                    socketState = SocketState.Connected;

                    // This routine never handles a reconnection
                    IDictionary<string, object> evtParams = new Dictionary<string, object>();
                    evtParams.Add(EventParam.Success, true);
                    // The flag is always false, since a connect reply never counts as a
                    // reconnection.
                    evtParams.Add(SysParam.IsReconnection, false);

                    // dispatch event
                    DispatchEvent(new BlueBoxEvent(BlueBoxEvent.CONNECTED, evtParams));

                    // Start polling
                    lastPollingTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // lastPollingTime is set just before this, so the watchdog's immediate first
                    // run at due time 0 does not fire.
                    timeoutMonitorTask = new Timer(PollTimeOutMonitor, null, 0, POLL_MONITOR_INTERVAL);

                    // Schedules the first poll pollSpeed ms from now.
                    PollNext();
                }

                // ------------------------------
                // Server side polling reply
                // ------------------------------
                else if (cmd == CMD_POLL)
                {
                    ByteBuffer byteData = null;

                    // A data value of "null" means the poll returned nothing, so byteData stays
                    // null and no event is dispatched.
                    if (data != BB_NULL)
                        byteData = DecodeResponse(data);

                    // Arms the next poll before dispatching, so the loop is already scheduled
                    // while listeners handle this payload.
                    PollNext();

                    // Parse and dispatch new data if available
                    if (byteData != null)
                    {
                        IDictionary<string, object> evtParams = new Dictionary<string, object>();
                        evtParams.Add(EventParam.Data, byteData);

                        DispatchEvent(new BlueBoxEvent(BlueBoxEvent.DATA_RECEIVED, evtParams));
                    }
                }

                // ------------------------------
                // Invalid session
                // ------------------------------
                else if (cmd == ERR_INVALID_SESSION)
                {
                    // Reported as a lost connection with the UNKNOWN reason; HandleConnectionLost
                    // ignores it if the client is already disconnected.
                    OnHttpError("Invalid BlueBox session");
                }

            }
            catch (AggregateException ae)
            {
                // Captured before the state reset below, so the branch further down still knows
                // whether this was the connect request.
                bool isConnecting = socketState == SocketState.Connecting;

                // Reset the state of a connection attempt; a lost session is reset by OnHttpError,
                // which reports it only while still connected.
                if (isConnecting)
                    socketState = SocketState.Disconnected;

                if (bitSwarm.ConfigData.BlueBox.Debug)
                    log.Exception(LogLevel.WARN, "Error sending BlueBox request", ae);

                // HttpRequestException covers network failures and a reply without a separator;
                // TaskCanceledException covers the 30 s timeout.
                if (ae.InnerException is HttpRequestException || ae.InnerException is TaskCanceledException)
                {
                    // A failed connect attempt produces ERROR instead of DISCONNECTED, since no
                    // session was ever established.
                    if (isConnecting)
                    {
                        IDictionary<string, object> evtParams = new Dictionary<string, object>();
                        evtParams.Add(EventParam.ErrorMessage, "BlueBox connection to: " + bbUrl + " failed");

                        DispatchEvent(new BlueBoxEvent(BlueBoxEvent.ERROR, evtParams));
                    }
                    else
                        OnHttpError("Error sending HTTP request to: " + bbUrl + " -- " + ae.InnerException.Message);
                }
                else
                    OnHttpError("Unexpected HTTP error: " + ae.Message + ", connecting to: " + bbUrl);
            }
        }

        /// <summary>
        /// Only while connected: once the state leaves Connected, no further poll is scheduled and
        /// the loop ends.
        /// </summary>
        void PollNext()
        {
            if (IsConnected)
            {
                // create new polling task
                pollNextTask = new Timer(Poll, null, pollSpeed, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposes the one-shot timer that fired it, records the send time for the watchdog and
        /// posts a poll, whose reply arms the next poll.
        /// </summary>
        private void Poll(Object state)
        {
            pollNextTask?.Dispose();

            if (IsConnected)
            {
                lastPollingTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                SendRequest(CMD_POLL, null, pollingConnection);
            }
        }

        /// <summary>
        /// Example: if the last poll was sent at t = 0, a check at t = 50 000 ms finds 50 000 &gt;
        /// 45 000 and disconnects with the UNKNOWN reason.
        /// </summary>
        private void PollTimeOutMonitor(Object state)
        {
            if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() > lastPollingTime + POLLING_TIMEOUT)
            {
                // The client is disconnected and stops polling, so a later loss is not reported again.
                socketState = SocketState.Disconnected;
                pollNextTask?.Dispose();

                var args = new Dictionary<string, object>
                {
                    { EventParam.DisconnectionReason, ClientDisconnectionReason.UNKNOWN }
                };
                DispatchEvent(new BlueBoxEvent(BlueBoxEvent.DISCONNECTED, args));

                timeoutMonitorTask?.Dispose();
            }
        }

        /// <summary>
        /// Encodes the command, posts it as a url-encoded form field to bbUrl and routes the reply
        /// to OnHttpResponse; with a null client nothing is sent.
        /// </summary>
        private void SendRequest(String cmd, ByteBuffer data, HttpClient httpClient)
        {
            String req = EncodeRequest(cmd, data);

            if (bitSwarm.ConfigData.BlueBox.Debug)
                log.Info("BB Outgoing: {0}", req);

            var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(SOLLAVO_HTTP, req)
                };
            // Form encoding escapes the '+', '/' and '=' characters that base64 payloads can
            // contain.
            var content = new FormUrlEncodedContent(values);

            httpClient?.PostAsync(bbUrl, content)
                .ContinueWith(OnHttpResponse);
        }
        /// <summary>
        /// Reports each loss once: it returns early when already disconnected, and otherwise clears
        /// the session, stops both timers and dispatches DISCONNECTED with the reason and any error
        /// message.
        /// </summary>
        private void HandleConnectionLost(String reason, String errMessage)
        {
            // Exit if already disconnected
            if (socketState == SocketState.Disconnected) return;

            // Reset Session
            sessId = null;

            // Set state
            socketState = SocketState.Disconnected;

            // Cleanup jobs
            pollNextTask?.Dispose();
            timeoutMonitorTask?.Dispose();

            // Create connection data
            Dictionary<String, Object> args = new Dictionary<string, object>();
            args.Add(EventParam.DisconnectionReason, reason);
            if (errMessage != null) args.Add(EventParam.ErrorMessage, errMessage);

            // Dispatch disconnection event
            DispatchEvent(new BlueBoxEvent(BlueBoxEvent.DISCONNECTED, args));
        }

        private void DispatchEvent(ApiEvent evt)
        {
            this.dispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// Example: sessId "s1", command "poll" and no data give "s1|poll|null"; a first connect
        /// gives "null|connect|null".
        /// </summary>
        private String EncodeRequest(String cmd, ByteBuffer data)
        {
            if (cmd == null) cmd = BB_NULL;

            string dataStr;
            if (data == null)
                dataStr = BB_NULL;
            else
                dataStr = Convert.ToBase64String(data.Array());

            return ((sessId ?? BB_NULL) + SEP + cmd + SEP + dataStr);
        }

        /// <summary>
        /// Turns the base64 payload of a poll reply back into bytes and wraps them in a ByteBuffer.
        /// </summary>
        private ByteBuffer DecodeResponse(String rawData)
        {
            return ByteBuffer.Wrap(Convert.FromBase64String(rawData));
        }
        #endregion

    }    
}
