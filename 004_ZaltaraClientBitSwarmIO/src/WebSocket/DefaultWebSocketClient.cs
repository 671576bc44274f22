using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Net.WebSockets;

using Zaltara.Client.Core;
using Zaltara.Client.Util;
using Zaltara.Client.Logging;

namespace Zaltara.Client.BitSwarm.IO.WebSocket
{
	/// <summary>
	/// Managed WebSocket client; reads run in an async loop rather than through ProcessState.
	/// </summary>
	internal class DefaultWebSocketClient: BaseWebSocketClient
	{
		private ClientWebSocket webSocket;
		private bool useWSS;
		private readonly int READ_BUFF_SIZE = 8192;
		
		public DefaultWebSocketClient(BitSwarmClient bitSwarm) : base(bitSwarm)
		{
		}
		
		//----------------------------------------------------------
		// Public interface
		//----------------------------------------------------------
		
		override public bool UseWSS
		{
			get { return useWSS; }
			set { useWSS = value; }
		}
		
		
		override public void ProcessState()
		{
			throw new NotSupportedException();
		}
		
		
		override public void Connect(string host, int port)
		{
			Connect(host, port, 0);
		}
		
		override public void Connect(string host, int port, int timeoutMillis)
		{
			// Checked here, before the async part, so the exception reaches the caller.
			if (socketState != SocketState.Disconnected)
			{
				throw new InvalidOperationException("Cannot connect now, current state is: " + socketState);
			}
			socketState = SocketState.Connecting;
			
			ConnectSocket(host, port, timeoutMillis);
		}
		
		/// <summary>
		/// Runs as async void, so connection failures never reach the caller and are reported only
		/// through the Error event.
		/// </summary>
		private async void ConnectSocket(string host, int port, int timeoutMillis)
		{
			// A timeout of zero or less means no timeout.
			using(CancellationTokenSource cts = new CancellationTokenSource(timeoutMillis > 0 ? timeoutMillis : Timeout.Infinite))
			{
				try
				{
					webSocket = new ClientWebSocket();
					ConfigData cfgData = bitSwarm.ConfigData;
					
					// Unsafe validation is applied only when both UseSSL and AllowUnsafeSSL are
					// set.
					if (bitSwarm.ConfigData.UseSSL && bitSwarm.ConfigData.AllowUnsafeSSL)
					{
						webSocket.Options.RemoteCertificateValidationCallback = (message, cert, chain, sslPolicyErrors) => true;
						log.Warn("SSL certificate validation is disabled in configuration ({0} flag); DO NOT USE IN PRODUCTION ENVIRONMENT", "AllowUnsafeSSL");
					}
					
					// Set the proxy if necessary
					if (cfgData.Proxy.Host != null && cfgData.Proxy.Port > 0)
					{
						System.Net.WebProxy proxy = new System.Net.WebProxy(cfgData.Proxy.Host + ":" + cfgData.Proxy.Port, cfgData.Proxy.BypassLocal);
					
						if (cfgData.Proxy.UserName != null)
							proxy.Credentials = new System.Net.NetworkCredential(cfgData.Proxy.UserName, cfgData.Proxy.Password);
					
						webSocket.Options.Proxy = proxy;
					}
					
					try
					{
						await webSocket.ConnectAsync(GetServerUri(host, port), cts.Token);
					}
					catch (OperationCanceledException)
					{
						// Timeout has occurred, convert the error to a simpler eqivalent 60x class
						throw new SocketException((int)SocketError.TimedOut);
					}
				
					// State must be Connected before ReadLoop starts, because the loop exits as
					// soon as the state is anything else.
					socketState = SocketState.Connected;
				
					SocketEvent evt;
					// Fire Connection event as connection has succeeded
					evt = new SocketEvent(SocketEvent.Connected);
					evtDispatcher.DispatchEvent(evt);
				
					// Start asynchronous reads
					ReadLoop();
				}
				catch(Exception err)
				{
					// Resetting to Disconnected allows a later Connect call, which otherwise
					// throws for any other state.
					socketState = SocketState.Disconnected;
					log.Warn("Connection to {0}:{1} failed -- Cause: {2}", host, port, err.Message);
				
					// Signal connection error
					SocketEvent evt;
					Dictionary<string, object> evtArgs;
						
					evtArgs = new Dictionary<string, object>();
					evtArgs.Add(EventParam.ErrorMessage, err.Message);
						
					evt = new SocketEvent(SocketEvent.Error, evtArgs);
					evtDispatcher.DispatchEvent(evt);
				}
			}
		}
		
		
		override public void Destroy(System.Object parameters)
		{
			base.Destroy(parameters);
			
			// Closing the socket before removing listeners lets a running read loop see
			// Disconnected and exit quietly.
			CloseSocket();
			RemoveAllEventListeners();
		}
		
		override public void Disconnect()
		{
			throw new InvalidOperationException();
		}
		
		
		override public void Disconnect(string reason, string errMessage)
		{
			// A second Disconnect throws, so only one Disconnected event is dispatched per
			// connection.
			if (socketState == SocketState.Disconnected)
				throw new InvalidOperationException("WebSocket connection is already closed");
			
			CloseSocket();
			
			Dictionary<string, object> evtArgs = new Dictionary<string, object>{ {EventParam.DisconnectionReason, reason} };
			
			if (errMessage != null)
				evtArgs.Add(EventParam.ErrorMessage, errMessage);
			
			evtDispatcher.DispatchEvent(
					new SocketEvent(
							SocketEvent.Disconnected,
							evtArgs));
		}
		
		
		override public async void Kill()
		{
			if (webSocket != null && webSocket.State == WebSocketState.Open) {
				try
				{
					await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
				}
				catch (Exception err)
				{
					// The peer dropped the connection during the close; the read loop reports it.
					log.Warn("WebSocket close error: {0}", err.Message);
				}
			}
		}
		
		
		override public async void Write(byte[] data)
		{
			try
			{
				if (webSocket != null)
				{
					await webSocket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
				}	
			}			
			catch(Exception err)
			{	
				// Handle the socket closing abruptly while in use
				if (socketState != SocketState.Disconnected)
				{
					log.Warn("WebSocket Write Error: {0}, State: {1}", err.Message, socketState);
					
					// Signal error state in case it's not permanent
					Disconnect(ClientDisconnectionReason.UNKNOWN, err.Message);
				}
				else
				{
					if (log.IsDebugEnabled)
						log.Debug("WebSocket write interrupted by local socket close: {0}", err.Message);
				}
			}	
		}
		
		
		override public void Write(byte[] data, TransportType txType)
		{
			throw new InvalidOperationException("Please use write(byte[]) instead");
		}
		
		
		#region Protected methods
		
		private async void ReadLoop()
		{
			byte[] readBuff = new byte[READ_BUFF_SIZE];

			// Keep the loop running as long as the state is connected
			while (webSocket != null && socketState == SocketState.Connected)
			{
				try
				{
					// Each receive reads at most 8192 bytes, and every chunk is dispatched as its
					// own DataReceived event without joining message fragments.
					WebSocketReceiveResult result = await webSocket.ReceiveAsync(readBuff, CancellationToken.None);
	
					// A zero-length result is treated as a closed connection even when the socket
					// still reports Open.
					if (result.Count == 0 || webSocket.State == WebSocketState.Closed || webSocket.State == WebSocketState.Aborted)
					{
						throw new IOException("Connection closed unexpectedly");
					}
	
					// Copying is needed because readBuff is reused by the next receive.
					byte[] tmpBuff = new byte[result.Count];
					Array.Copy(readBuff, tmpBuff, tmpBuff.Length);

					var evt = new SocketEvent(SocketEvent.DataReceived);
					evt.Params.Add(EventParam.Data, tmpBuff);
					evtDispatcher.DispatchEvent(evt);
				}
				catch (Exception err)
				{
					if (socketState != SocketState.Disconnected)
					{
						log.Warn("WebSocket Read Error: {0}, State: {1}", err.Message, socketState);
						
						// Signal error state in case it's not permanent
						Disconnect(ClientDisconnectionReason.UNKNOWN, err.Message);

						// Stop the read loop thread
						break;
					}
					else
					{
						// If the socket is disconnected at this point it means that the client has triggered it with a controlled Disconnect() or it has been forcibly reset
						if (log.IsDebugEnabled)
							log.Debug("WebSocket read interrupted by local socket close: {0}", err.Message);
						
						break;
					}
				}
			}
			
			log.Info("Exiting WebSocket Read Loop");
		}
		
		private void CloseSocket()
		{
			// The state is set first so the read loop and write handler treat the resulting errors
			// as a local close.
			socketState = SocketState.Disconnected;

			try
			{
				if (webSocket != null && webSocket.State == WebSocketState.Open)
				{
					// Close the web socket
					webSocket.Abort();
					log.Info("WebSocket closed");
				}
			}
			catch (Exception err)
			{
				log.Exception(LogLevel.WARN, "Error closing WebSocket", err);
			}
		}
		
		#endregion
	}
}
