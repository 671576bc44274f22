/*
 * Carries the binary protocol over a System.Net.WebSockets ClientWebSocket. Connect checks and
 * sets the state synchronously, then an async method opens the socket, optionally with a timeout,
 * a proxy and relaxed certificate checks, dispatches Connected and starts a receive loop that
 * dispatches each received chunk as DataReceived. Write sends each byte array as one binary
 * message. A read or write failure while not already disconnected goes through Disconnect, which
 * aborts the socket and dispatches Disconnected; the shared socketState field both stops the loop
 * and tells local closes from unexpected ones.
 */
using Zaltara.Client.Core;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Zaltara.Client.BitSwarm.IO.WebSocket
{
    /**
     * This socket client is based on {@link System.Net.WebSockets}.
     */
    class DefaultWebSocketClient : BaseWebSocketClient
    {
        private ClientWebSocket webSocket;

        public DefaultWebSocketClient(BitSwarmClient bitSwarm) : base(bitSwarm)
        {

        }

        /// <summary>
        /// Receive buffer size: a longer message arrives as several ReceiveAsync results, and each
        /// is dispatched on its own.
        /// </summary>
        readonly int READ_BUFF_SIZE = 8192;

        private bool useWSS = false;
        public override bool UseWSS { get { return useWSS; } set { useWSS = value; } }

        /// <summary>
        /// Not supported by this client; it always throws.
        /// </summary>
        public override void ProcessState()
        {
            throw new NotSupportedException();
        }

        public override void Connect(string host, int port)
        {
            Connect(host, port, 0);
        }

        public override void Connect(string host, int port, int timeoutMillis)
        {
            // Checked here, before the async part, so the exception reaches the caller.
            if (socketState != SocketState.Disconnected)
            {
                throw new InvalidOperationException("Cannot connect now, current state is: " + this.socketState.ToString());
            }
            // Set before the async part begins, so a second Connect call made meanwhile throws at
            // once.
            socketState = SocketState.Connecting;

            this.ConnectSocket(host, port, timeoutMillis);
        }

        /// <summary>
        /// Because this is async void, no exception reaches the caller, so every failure is
        /// reported as an Error event instead.
        /// </summary>
        private async void ConnectSocket(string host, int port, int timeoutMillis)
        {
            // With a positive timeout the token cancels after that many ms, so 5000 cancels a
            // connect still pending after 5 s; zero means no timeout.
            CancellationTokenSource cts = timeoutMillis > 0 ? new CancellationTokenSource(timeoutMillis) : new CancellationTokenSource();

            try
            {
                try
                {
                    webSocket = new ClientWebSocket();

                    ConfigData connCfg = bitSwarm.ConfigData;

                    // Check for unsafe SSL connections
                    if (bitSwarm.ConfigData.UseSSL && bitSwarm.ConfigData.AllowUnsafeSSL)
                    {
                        // Accepts any server certificate, but only when both UseSSL and
                        // AllowUnsafeSSL are set.
                        webSocket.Options.RemoteCertificateValidationCallback = (message, cert, chain, sslPolicyErrors) => true;
                        log.Warn("SSL certificate validation is disabled in configuration ({0} flag); DO NOT USE IN PRODUCTION ENVIRONMENT", "AllowUnsafeSSL");
                    }

                    // Check for proxy details
                    if (connCfg.Proxy.Host != null && connCfg.Proxy.Port > 0)
                    {
                        // The proxy address is built as "host:port", and credentials go on the
                        // proxy only when a user name is set.
                        WebProxy proxy = new WebProxy(connCfg.Proxy.Host + ":" + connCfg.Proxy.Port, connCfg.Proxy.BypassLocal);
                        // Check for proxy credentials
                        if (connCfg.Proxy.UserName != null)
                        {
                            proxy.Credentials = new NetworkCredential(connCfg.Proxy.UserName, connCfg.Proxy.Password);
                        }
                        webSocket.Options.Proxy = proxy;
                    }


                    // Completes only once the handshake succeeds; a cancelled token raises
                    // OperationCanceledException.
                    await webSocket.ConnectAsync(GetServerUri(host, port), cts.Token);

                    // Must precede ReadLoop, whose loop runs only while the state is Connected.
                    socketState = SocketState.Connected;

                    // Dispatch the Connected event
                    SocketEvent sEvent = new SocketEvent(SocketEvent.Connected);
                    evtDispatcher.DispatchEvent(sEvent);

                    // Start the receiving loop
                    ReadLoop();
                }
                catch (OperationCanceledException)
                {
                    // A timeout is rethrown as a TimedOut SocketException, so the outer catch
                    // reports it like any other connect failure.
                    throw new SocketException((int)SocketError.TimedOut);
                }
            }
            catch (Exception e)
            {
                // Fallback state
                socketState = SocketState.Disconnected;

                // A failed connect yields an Error event carrying the exception message, not a
                // Disconnected event.
                log.Warn("Connection to {0}:{1} failed -- Cause: {2}", host, port, e.Message);

                // Report the failure
                SocketEvent sEvent = new SocketEvent(SocketEvent.Error);
                sEvent.Params.Add(EventParam.ErrorMessage, e.Message);
                evtDispatcher.DispatchEvent(sEvent);
            }
            finally
            {
                // Disposed on every path, including a successful connect, since only ConnectAsync
                // uses the token.
                cts.Dispose();
            }

        }

        /// <summary>
        /// Runs the base teardown, then closes the socket without dispatching anything and removes
        /// all listeners, so no Disconnected event is sent.
        /// </summary>
        public override void Destroy(object parameters)
        {
            base.Destroy(parameters);
            CloseSocket();
            this.RemoveAllEventListeners();
        }

        /// <summary>
        /// The parameterless form always throws; the reason-taking overload is the one the read and
        /// write paths call.
        /// </summary>
        public override void Disconnect()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws when already disconnected. Otherwise CloseSocket sets Disconnected before
        /// aborting, so the read loop's pending receive fails as a local close and no second event
        /// follows.
        /// </summary>
        public override void Disconnect(String reason, String errMessage)
        {
            if (socketState == SocketState.Disconnected)
            {
                throw new InvalidOperationException("WebSocket connection is already closed");
            }

            this.CloseSocket();

            Dictionary<String, Object> evtArgs = new Dictionary<string, object>();
            evtArgs.Add(EventParam.DisconnectionReason, reason);
            if (errMessage != null) evtArgs.Add(EventParam.ErrorMessage, errMessage);

            evtDispatcher.DispatchEvent(new SocketEvent(SocketEvent.Disconnected, evtArgs));
        }

        /// <summary>
        /// Starts a normal close handshake only when the socket is Open; it does not change
        /// socketState or dispatch anything itself.
        /// </summary>
        public override async void Kill()
        {
            // Close the WebSocket
            if (this.webSocket != null && this.webSocket.State == WebSocketState.Open)
            {
                try
                {
                    await this.webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
                catch (Exception e)
                {
                    // The peer dropped the connection during the close; the read loop reports it.
                    log.Warn("WebSocket close error: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Returns before the send completes; with no socket the data is dropped, and a failure
        /// while not disconnected ends the connection with the UNKNOWN reason.
        /// </summary>
        public override async void Write(byte[] data)
        {
            try
            {
                if (this.webSocket != null)
                {
                    // endOfMessage is true, so each call sends exactly one complete binary
                    // message.
                    await this.webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None);
                }
            }
            catch (Exception e)
            {

                // Check if it's a connection close, or an internal error
                if (socketState != SocketState.Disconnected)
                {
                    // Arf, something bad happened ...
                    log.Warn("WebSocket Write Error: {0}, State: {1}", e.Message, socketState);
                    Disconnect(ClientDisconnectionReason.UNKNOWN, e.Message);
                }
                else
                {
                    // We are probably closing the socket, thus generating a ThreadInterrupted or other IO Exception
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("WebSocket write interrupted by local socket close: {0}", e.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Choosing a transport is not supported over WebSocket; this always throws.
        /// </summary>
        public override void Write(byte[] data, TransportType txType)
        {
            throw new InvalidOperationException("Please use write(byte[]) instead");
        }

        /// <summary>
        /// Loops while a socket exists and the state is Connected, reusing one buffer for every
        /// receive; any exception ends the loop.
        /// </summary>
        private async void ReadLoop()
        {
            // Holds raw bytes received
            var data = new byte[READ_BUFF_SIZE];

            while (this.webSocket != null && this.socketState == SocketState.Connected)
            {
                try
                {
                    WebSocketReceiveResult result = await this.webSocket.ReceiveAsync(new ArraySegment<byte>(data), CancellationToken.None);

                    // A zero-length result or a closed or aborted socket becomes an IOException,
                    // so a server close is handled by the catch like any other read failure.
                    if (result.Count == 0 || webSocket.State == WebSocketState.Closed || webSocket.State == WebSocketState.Aborted)
                    {
                        throw new System.IO.IOException("Connection closed unexpectedly");
                    }


                    // Normal data reception, copy the buffer to a new array and dispatch the SocketEvent
                    byte[] copyBuff = new byte[result.Count];
                    // Copies only the received count, because the next receive overwrites the
                    // buffer; a 100-byte chunk yields a 100-byte array.
                    Array.Copy(data, copyBuff, copyBuff.Length);

                    SocketEvent socketEvt = new SocketEvent(SocketEvent.DataReceived);
                    socketEvt.Params.Add(EventParam.Data, copyBuff);


                    evtDispatcher.DispatchEvent(socketEvt);

                }
                catch (Exception e)
                {
                    // Check if it was a local disconnection or something wrong happened
                    if (socketState != SocketState.Disconnected)
                    {
                        // Unwilling disconnection
                        log.Warn("WebSocket Read Error: {0}, State: {1}", e.Message, socketState);
                        Disconnect(ClientDisconnectionReason.UNKNOWN, e.Message);
                    }
                    else
                    {
                        // We are probably closing the socket, thus generating a ThreadInterrupted or other IO Exception
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("WebSocket read interrupted by local socket close: {0}", e.Message);
                        }
                    }

                    // In both cases we need to abort the loop
                    break;
                }
            }

            log.Info("Exiting WebSocket Read Loop");
        }

        /// <summary>
        /// Sets Disconnected before aborting, so failures then raised in the read loop and in
        /// pending writes are treated as a local close. The abort is called only while the socket
        /// is Open.
        /// </summary>
        private void CloseSocket()
        {
            // Set the current state
            socketState = SocketState.Disconnected;

            // Close the WebSocket         

            try
            {
                if (this.webSocket != null && this.webSocket.State == WebSocketState.Open)
                {
                    this.webSocket.Abort();
                    log.Info("WebSocket closed");
                }
            }
            catch (Exception e)
            {
                log.Exception(LogLevel.WARN, "Error closing WebSocket", e);
            }
        }

    }
}
