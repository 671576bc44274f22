using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Concurrent;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Core;
using Zaltara.Client.Util;
using Zaltara.Client.Logging;

using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.IO.Protocol;

namespace Zaltara.Client.BitSwarm.IO
{
	
	internal class SOLLAVOTcpClient : BaseSocketClient
	{
		readonly BlockingCollection<byte[]>		outPacketQ;
		TcpClient	tcpSocket;
		readonly int READ_BUFF_SIZE = 8192;
		
		public SOLLAVOTcpClient (BitSwarmClient bitSwarm) : base(bitSwarm) 
		{		
			outPacketQ = new BlockingCollection<byte[]>();
		}
		
		/**
		 * Socket connection without timeout.<br/>
		 * Note: a runtime exception is thrown in case the socket is already connected
		 * 
		 * @param host
		 * @param port
		 */
		public override void Connect (string host, int port)
		{
			Connect(host, port, 0);
		}

		/**
		 * Socket connection with timeout; the connection is established asynchronously but a timeout can be set to prevent the client to remain stuck when 
		 * a connection fails because of wrong IP/Port parameters.<br/> 
		 * When the client is already connected an exception is thrown. 
		 * 
		 * @param host
		 * @param port
		 * @param timeout
		 * expressed in milliseconds
		 */
		public override void Connect(string host, int port, int timeoutMillis)
		{			
			// Checked here, before the async part, so the exception reaches the caller.
			if(socketState != SocketState.Disconnected)
				throw new InvalidOperationException("Cannot connect now, current state is: " + socketState);
			
			socketState = SocketState.Connecting;

			ConnectSocket(host, port, timeoutMillis);
		}

		private async void ConnectSocket(string host, int port, int timeoutMillis)
		{
			using var cts = new CancellationTokenSource(timeoutMillis > 0 ? timeoutMillis : Timeout.Infinite);

			try
			{
				try
				{
					tcpSocket = new TcpClient
					{
						LingerState = new LingerOption(false, 0),
						NoDelay = bitSwarm.ConfigData.TcpNoDelay
					};

					// Async connection with cancel support
					await tcpSocket.ConnectAsync(host, port, cts.Token);

					socketState = SocketState.Connected;

					// Drops an end marker left by an earlier connection whose write loop had
					// already exited, so the new write loop does not stop at once.
					while (outPacketQ.TryTake(out _)) { }

					var threadRead = new Thread(ReadLoop);
					threadRead.Start();

					// Start Write Loop
					var threadWrite = new Thread(WriteLoop);
					threadWrite.Start();

					var evt = new SocketEvent(SocketEvent.Connected);
					evtDispatcher.DispatchEvent(evt);
				}
				catch (OperationCanceledException)
				{
					throw new SocketException((int)SocketError.TimedOut);
				}
			}
			catch (SocketException ex)
			{
				socketState = SocketState.Disconnected;
				log.Warn("Connection to {0}:{1} failed -- Cause: {2}", host, port, ex.Message);

				var evt = new SocketEvent(SocketEvent.Error);
				evt.Params.Add(EventParam.ErrorMessage, ex.Message);

				evtDispatcher.DispatchEvent(evt);
			}
		}

		/**
		 * Closes the client and releases the socket. An abrupt disconnection occurs and the onSocketClose event is triggered.
		 * The client can be reconnected again after calling this method.
		 */
		public override void Destroy(object parameters = null)
		{
			base.Destroy(parameters);
			
			CloseSocket();
			RemoveAllEventListeners();
		}
		
		/** For UDP client only*/
		public override void Disconnect ()
		{
			throw new InvalidOperationException();
		}

		/** Can throw exceptions if called directly */
		public override void Disconnect (string reason, string errMessage)
		{
			lock (outPacketQ)
			{
				if(socketState == SocketState.Disconnected)
					throw new InvalidOperationException("TCP connection is already closed");
				
				CloseSocket();
			}
			
			var evtParams = new Dictionary<string, object>() { { EventParam.DisconnectionReason, reason } };
			if(errMessage != null)
				evtParams.Add(EventParam.ErrorMessage, errMessage);
			
			var evt = new SocketEvent(SocketEvent.Disconnected, evtParams);
			evtDispatcher.DispatchEvent(evt);
		}
		
		/** Brutally closes the socket and does not trigger any connection event */
		public override void Kill()
		{
			if(tcpSocket != null)
				tcpSocket.Close();
		}
		
		public override void Write(byte[] data)
		{ 
			outPacketQ.Add(data);
		} 
		
		/** Not implemented */
		public override void Write(byte[] data, TransportType txType)
		{
			throw new InvalidOperationException("Please use write(byte[]) instead");
		}

		/** Internal helpers */
		void ReadLoop()
		{
			byte[] tmpBuffer = new byte[READ_BUFF_SIZE];
			
			while(socketState == SocketState.Connected)
			{
				try
				{
					int len = tcpSocket.GetStream().Read(tmpBuffer);
					if(len == 0)
					{
						throw new System.IO.IOException("Connection closed unexpectedly");
					}
					
					byte[] dataBuff = new byte[len];
					
					Array.Copy(tmpBuffer, dataBuff, dataBuff.Length);
					
					var evt = new SocketEvent(SocketEvent.DataReceived);
					evt.Params.Add(EventParam.Data, dataBuff);
					
					evtDispatcher.DispatchEvent(evt);
					
				} 
				catch(Exception e)
				{
					// socketState can only be destroyed by close() calling Destroy(). Under the
					// lock only the first of the two loops to fail calls Disconnect.
					lock (outPacketQ)
					{
						if(socketState != SocketState.Disconnected)
						{
							log.Warn("TCP Read Error: {0}, State: {1}", e.Message, socketState);
							Disconnect(ClientDisconnectionReason.UNKNOWN, e.Message);
						}
						else if (log.IsDebugEnabled)
							log.Debug("TCP read interrupted by local socket close: {0}", e.Message);
					}
				}
			}

			log.Info("Exiting TCP Read Loop");
		}

		void WriteLoop()
		{
			while (socketState == SocketState.Connected)
			{
				try
				{
					// Take() blocks until new data is available
					byte[] data = outPacketQ.Take();
					if (data.Length == 0)
					{
						break;
					}
					tcpSocket.GetStream().Write(data);
				}
				catch (Exception e)
				{
					log.Warn("TCP Write Error: {0}, State: {1}", e.Message, socketState);

					lock (outPacketQ)
					{
						if (socketState != SocketState.Disconnected)
						{
							Disconnect(ClientDisconnectionReason.UNKNOWN, e.Message);
						}
					}
				}

			}
			log.Info("Exiting TCP Write Loop");
		}

		void CloseSocket()
		{
			socketState = SocketState.Disconnected;
			
			try
			{
				// Socket connected
				if (tcpSocket != null && tcpSocket.Connected)
				{
					tcpSocket.Close(); // Closes also NetworkStream and frees resources
					log.Info("TCP Socket closed");
				}
				outPacketQ.Add(Array.Empty<byte>());
			}
			catch (Exception exc)
			{
				log.Exception(LogLevel.WARN, "Error closing TCP socket", exc);
			}
			
			
		}
		
		
	}
}
