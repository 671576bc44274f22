/*
 * WebSocket transport for Unity WebGL that drives a socket held outside managed code through
 * imported functions, using the integer handle from SocketCreate. Connect only creates the socket
 * and sets Connecting. State changes happen only inside ProcessState, so the owner must call it
 * repeatedly to learn whether the socket opened or failed and to pull received messages. While the
 * state is Connected, each call drains every queued message into DataReceived events. The timeout
 * argument of Connect is not used.
 */
using System;
using System.Runtime.InteropServices;

using Zaltara.Client.Core;
using Zaltara.Client.Util;
using Zaltara.Client.Logging;

namespace Zaltara.Client.BitSwarm.IO.WebSocket.Platform
{
	internal class UnityWebGLWebSocketClient: BaseWebSocketClient
	{
		/// <summary>
		/// These entry points are linked into the build itself ("__Internal"), and each one after
		/// SocketCreate takes the handle it returned.
		/// </summary>
		[DllImport("__Internal", EntryPoint="SocketCreate")]
		private static extern int SocketCreate(string url);
		
		[DllImport("__Internal", EntryPoint="SocketState")] 
		private static extern int SocketState(int socketInstance);
		
		[DllImport("__Internal", EntryPoint = "SocketSend")]
		private static extern void SocketSend(int socketInstance, byte[] buffer, int size, bool asString);
		
		[DllImport("__Internal", EntryPoint = "SocketRecv")]
		private static extern void SocketRecv(int socketInstance, IntPtr buffer, int size);
		
		[DllImport("__Internal", EntryPoint = "SocketRecvLength")]
		private static extern int SocketRecvLength(int socketInstance);
		
		[DllImport("__Internal", EntryPoint = "SocketClose")]
		private static extern void SocketClose(int socketInstance);
		
		[DllImport("__Internal", EntryPoint = "SocketError")]
		private static extern string SocketError(int socketInstance);
		
		/// <summary>
		/// Holds the handle from SocketCreate; it is 0 until Connect runs.
		/// </summary>
		private int socketInstanceRef = 0;
		private bool useWSS = false;
		/// <summary>
		/// Host and port are kept only for the failure log in ProcessState.
		/// </summary>
		private string host = "";
		private int port;
		
		public UnityWebGLWebSocketClient(BitSwarmClient bitSwarm) : base(bitSwarm)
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
			// While Connecting, a non-empty error string means failure and a native state of 1
			// means open. Any other state leaves the client Connecting until a later call.
			if (socketState == Zaltara.Client.BitSwarm.SocketState.Connecting)
			{
				string error = SocketError(socketInstanceRef);
				if (string.IsNullOrEmpty(error))
				{
					if (SocketState(socketInstanceRef) == 1)
					{
						socketState = Zaltara.Client.BitSwarm.SocketState.Connected;
						var evt = new SocketEvent(SocketEvent.Connected);
						evtDispatcher.DispatchEvent(evt);
					}
				}
				else
				{
					// On failure the state goes straight to Disconnected without CloseSocket, and
					// an Error event carries the native message.
					socketState = Zaltara.Client.BitSwarm.SocketState.Disconnected;
					log.Warn("Connection to {0}:{1} failed -- Cause: {2}", host, port, error);

					// Signal connection error
					var errorEvt = new SocketEvent(SocketEvent.Error);
					errorEvt.Params.Add(EventParam.ErrorMessage, error);
					evtDispatcher.DispatchEvent(errorEvt);
				}
			}
			else if (socketState == Zaltara.Client.BitSwarm.SocketState.Connected)
			{
                // While Connected, a reported error ends the connection through Disconnect, which
                // closes the socket and raises Disconnected. Otherwise, queued messages are read.
                string error = SocketError(socketInstanceRef);
                if (string.IsNullOrEmpty(error))
                {
                    ReadLoop();
                }
                else
                {
                    log.Warn("WebSocket Read Error: {0}, State: {1}", error, socketState);

                    // Signal error state in case it's not permanent
                    Disconnect(ClientDisconnectionReason.UNKNOWN, error);
                }
            }
		}

		override public void Connect(string host, int port)
		{
			this.host = host;
			this.port = port;
			// Connecting is set before the socket is created, so the next ProcessState polls the
			// new handle.
			socketState = Zaltara.Client.BitSwarm.SocketState.Connecting;
			socketInstanceRef = SocketCreate(GetServerUri(host, port).ToString());
		}
		
		override public void Connect(string host, int port, int timeoutMillis)
		{
			// timeoutMillis is not passed on.
			Connect(host, port);
		}
		
		
		override public void Destroy(System.Object parameters)
		{
			base.Destroy(parameters);
			
			// Closes the socket without raising Disconnected, then removes all listeners.
			CloseSocket();
			RemoveAllEventListeners();
		}
		
		override public void Disconnect()
		{
			throw new InvalidOperationException();
		}
		
		
		override public void Disconnect(string reason, string errMessage)
		{
			// Once the socket is closed, a second call throws instead of raising Disconnected
			// again.
			if (socketState == Zaltara.Client.BitSwarm.SocketState.Disconnected)
				throw new InvalidOperationException("WebSocket connection is already closed");
			
			CloseSocket();
			
			var evtArgs = new System.Collections.Generic.Dictionary<string, object>
			{
				{EventParam.DisconnectionReason, reason}
			};
			if (errMessage != null)
				evtArgs.Add(EventParam.ErrorMessage, errMessage);
			
			evtDispatcher.DispatchEvent(
					new SocketEvent(
							SocketEvent.Disconnected,
							evtArgs));
		}
		
		
		/// <summary>
		/// Closes the native socket without changing socketState or raising events; any error is
		/// only logged.
		/// </summary>
		override public void Kill()
		{
			try
			{
				SocketClose(socketInstanceRef);
			}
			catch (Exception err)
			{
				log.Exception(LogLevel.WARN, "Error closing WebSocket", err);
			}
		}
		
		
		override public void Write(Byte[] data)
		{
			try
			{
				// Sends the whole array as binary, since asString is false.
				SocketSend(socketInstanceRef, data, data.Length, false);
			}
			catch(Exception err)
			{
				// Handle the socket closing abruptly while in use
				if (socketState != Zaltara.Client.BitSwarm.SocketState.Disconnected)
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
		
		
		override public void Write(Byte[] data, TransportType txType)
		{
			throw new InvalidOperationException("Please use write(byte[]) instead");
		}
		
		
		#region Protected methods

		private void ReadLoop()
		{
			// Keep reading as long as there's some data in the buffer
			int size = -1;
			// SocketRecvLength gives the size of the next queued message and 0 when none is left.
			// Each message passes through a temporary unmanaged block, which must be freed after
			// Marshal.Copy and before the next pass, or every message would leak size bytes.
			while ((size = SocketRecvLength(socketInstanceRef)) != 0)
			{
				// Array
				byte[] bytes = new byte[size];
					
				// Extract the pointer for the message
				IntPtr src = Marshal.AllocHGlobal(size);
				SocketRecv(socketInstanceRef, src, size);

				// Create the array
				Marshal.Copy(src, bytes, 0, size);
				Marshal.FreeHGlobal(src);


				// Dispatch the read event
				var evt = new SocketEvent(SocketEvent.DataReceived);
				// Listeners get one event per native message, each with its own array.
				evt.Params.Add(EventParam.Data, bytes);
				evtDispatcher.DispatchEvent(evt);
			}
		}

		/// <summary>
		/// The state is set to Disconnected before closing, so later write errors are logged at
		/// debug level instead of calling Disconnect again.
		/// </summary>
		private void CloseSocket()
		{
			// Update the flag
			socketState = Zaltara.Client.BitSwarm.SocketState.Disconnected;

			try
			{
				// Close the web socket
				SocketClose(socketInstanceRef);
			}
			catch (Exception err)
			{
				log.Exception(LogLevel.WARN, "Error closing WebSocket", err);
			}
		}
		
		#endregion
	}
}
