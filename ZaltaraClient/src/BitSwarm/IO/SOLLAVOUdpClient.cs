/*
 * Opens a UDP channel to the server and completes it through an initialization request sent over
 * the main BitSwarm connection, whose answer arrives as a UdpHandshake event. Connect resolves the
 * host, connects the socket, starts a blocking read thread and a write thread, sends the request
 * and arms a retry timer. OnUdpHandshake switches to Connected and builds the RDPTransport, whose
 * handlers turn incoming data into DataReceived events and queue outgoing data. It also starts a
 * periodic check that either disconnects an idle channel or sends a ping. CloseSocketAndCleanUp is
 * the shared teardown used by every failure and disconnect path.
 */
using System;

using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;
using System.Threading;

using Zaltara.Client.BitSwarm;
using Zaltara.Client.Core;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

using Zaltara.Client.Controllers;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.Rdp.Core;
using Zaltara.Client.BitSwarm.Rdp.Data;

using EndPoint = Zaltara.Client.BitSwarm.Rdp.Data.EndPoint;

namespace Zaltara.Client.BitSwarm.IO
{
    internal class SOLLAVOUdpClient : BaseUdpSocketClient
	{

		/// <summary>
		/// Datagrams waiting for the write thread; both Write and the RDP outgoing handler feed it.
		/// </summary>
		readonly BlockingCollection<byte[]>  outPacketQ;

		UdpClient udpSocket;
		
		/// <summary>
		/// With connectionAttemptCount starting at 1, the init request is sent at most 3 times,
		/// each followed by a 3000 ms wait before OnTimeout runs.
		/// </summary>
		readonly int MAX_RETRY = 3;
		readonly int RESPONSE_TIMEOUT = 3000;
    /// <summary>
    /// Period of TimeoutCheckRunner, in seconds.
    /// </summary>
    private readonly int KEEP_ALIVE_SECONDS = 4;
    /// <summary>
    /// Guards creation and disposal of udpTimeout between StartTimer and StopTimer.
    /// </summary>
    private readonly object syncLock = new object();

		/// <summary>
		/// One-shot retry timer for the init request.
		/// </summary>
		Timer udpTimeout;
		
		/// <summary>
		/// Periodic idle check, created only once the handshake completes.
		/// </summary>
		Timer timeoutCheckTask;
		
		int connectionAttemptCount;
		/// <summary>
		/// Default idle limit, replaced by the server's value in OnUdpHandshake.
		/// </summary>
		int maxUdpIdleSecs = 10;
		
		bool udpKeepAlive;
		/// <summary>
		/// Null until the handshake; ReadLoop, Write and IsUdpInited use that to tell the two
		/// phases apart.
		/// </summary>
		RDPTransport rdpTx;
		EndPoint serverEndPoint;
		
		// UDP timeout check
		long lastUdpPacketTime;

		/// <summary>
		/// Kept in a field so Destroy can remove the same delegate that the constructor registered.
		/// </summary>
		readonly Zaltara.Client.Core.EventListenerDelegate udpHandshakeListener;

		public SOLLAVOUdpClient (BitSwarmClient bitSwarm) : base(bitSwarm)
		{
			outPacketQ = new BlockingCollection<byte[]>();
			
			// Counts the first attempt, so OnTimeout allows two retries.
			connectionAttemptCount = 1;
			
			udpHandshakeListener = OnUdpHandshake;
			bitSwarm.AddEventListener(SocketEvent.UdpHandshake, udpHandshakeListener);
		}
		
		/**
		 * 
		 * Note: the port is not read from the Configuration data but must be passed by the 
		 * client during the connection process
		 * 
		 */
		public override void Connect (string host, int port)
		{
			if(socketState != SocketState.Disconnected)
				throw new InvalidOperationException("Cannot connect now, current state is: " + socketState);
			
			IPAddress ipAdd = null;
			// Keeps the last address seen but stops at the first IPv4 one: [v6, v4] gives v4,
			// while [v6a, v6b] gives v6b.
			foreach (IPAddress entry in Dns.GetHostAddresses(host))
			{
				ipAdd = entry;
				if (entry.AddressFamily == AddressFamily.InterNetwork)
				{
					break;
				}
			}

			// An empty lookup result leaves ipAdd null.
			if (ipAdd == null)
			{
				throw new ArgumentException("No valid IP address could be found for domain name '" + host + "'");
			}
			
			serverEndPoint = new EndPoint(null, new IPEndPoint(ipAdd, port));
			
			socketState = SocketState.Connecting;
			
			try
			{
				udpSocket = new UdpClient(ipAdd.AddressFamily);
				// Fixes the remote peer, so WriteLoop can call Send without an endpoint.
				udpSocket.Connect(serverEndPoint.Address);

                // Start Read Loop
                var threadRead = new Thread(ReadLoop);
                threadRead.Start();

                // Start Write Loop
                var threadWrite = new Thread(WriteLoop);
                threadWrite.Start();

                SendInitializationRequest();
			}
			catch (SocketException sockEx)
			{
				// Report error
				log.Exception(LogLevel.WARN, "I/O Error while initializing UDP", sockEx);

				// Resets the state to Disconnected, so Connect may be called again.
				CloseSocketAndCleanUp();
				var evt = new BitSwarmEvent(BitSwarmEvent.UDP_CONNECT, new Dictionary<string, object>() { { EventParam.Success, false } });
				bitSwarm.Dispatcher.DispatchEvent(evt);
			}
		}

		/// <summary>
		/// The timeout is ignored; the retry timer governs how long the handshake may take.
		/// </summary>
		public override void Connect(string host, int port, int timeoutMillis)
		{
			Connect(host, port);
		}
	
		/** udp client specific */
		public override void Destroy(object parameters = null)
		{
			// The caller must disconnect first, which has already closed the socket and timers.
			if(socketState != SocketState.Disconnected)
				throw new InvalidOperationException("This should be called only when disconnected. Current state is: " + socketState);
			
			if (rdpTx != null) rdpTx.Destroy();
			
			bitSwarm.RemoveEventListener(SocketEvent.UdpHandshake, udpHandshakeListener);
			
			RemoveAllEventListeners();
		}
		
		/** Triggers a SocketEvent.Disconnected event */
		public override void Disconnect ()
		{
			Disconnect(ClientDisconnectionReason.MANUAL, null);
		}

		public override void Disconnect (string reason, string errMessage)
		{
			// Repeated calls return quietly, so the idle check and the RDP error handler can both
			// call this without firing two Disconnected events.
			if(socketState == SocketState.Disconnected)
				return;
			
			CloseSocketAndCleanUp();
			
			var evtParams = new Dictionary<string, object>() { { EventParam.DisconnectionReason, reason } };
			if(errMessage != null)
				evtParams.Add(EventParam.ErrorMessage, errMessage);
			
			var evt = new SocketEvent(SocketEvent.Disconnected, evtParams);
			evtDispatcher.DispatchEvent(evt);
		}
		
		/** Brutally closes the socket and does not trigger any connection event; NOT IMPLEMENTED IN UDP */
		public override void Kill()
		{
			throw new InvalidOperationException();
		}
		
		public override void Write (byte[] data)
		{
			outPacketQ.Add(data);
		}
		
		/// <summary>
		/// Before the handshake, rdpTx is null and the data is dropped.
		/// </summary>
		public override void Write(byte[] data, TransportType txType)
		{
			if(rdpTx != null) rdpTx.SendData(data, txType.ToRdpMode(), serverEndPoint);
		}

		public override bool IsUdpInited
		{
			get
			{
				return rdpTx != null;
			}
		}

		void SendInitializationRequest()
		{
			// Initialization request through TCP
			var initRequest = new UdpInitRequest(bitSwarm.ElneRen.MySelf)
			{
				TargetController = SystemController.CONTROLLER_ID,
				TransportType = TransportType.UDP
			};
			try
			{
				// Let the BitSwarm dispatch the UDP Initialization request
				bitSwarm.Send(initRequest.Request);
				// The timer is armed only if Send returned; if Send throws, the exception is only
				// logged and no further attempt is scheduled.
				StartTimer();
			}
			catch (Exception ex)
			{
				log.Exception(LogLevel.WARN, ex);
			}
		}
		
		void OnUdpHandshake(ApiEvent evt)
		{
			// A handshake arriving after the retries gave up finds the state Disconnected and
			// throws.
			if(socketState != SocketState.Connecting)
				throw new InvalidOperationException("UdpHandshake received in wrong state: " + socketState);
			
			StopTimer();
			socketState = SocketState.Connected;
			
			// The parameter is unboxed as a byte, so it must have been stored as one; any other
			// boxed type throws InvalidCastException.
			maxUdpIdleSecs = (byte)evt.GetParam(SysParam.MaxUdpIdleSecs);
			udpKeepAlive = (bool)evt.GetParam(SysParam.UdpKeepAlive);
			
			var cfg = (TransportConfig)evt.GetParam(SysParam.RdpCfg);
			
			var level = bitSwarm.ConfigData.NetDebugLevel;
			if(level == NetDebugLevel.PROTOCOL ||
				level == NetDebugLevel.PACKET)
				log.Info(cfg.ToString());
			
			
			if (log.IsDebugEnabled)
				log.Debug("UDP Handhake complete, MaxUdpIdleSeconds: {0}", maxUdpIdleSecs);
			
			// Incoming user data becomes DataReceived events, outgoing frames go through the write
			// queue, pings refresh the idle timestamp, and reliable-delivery errors disconnect the
			// channel.
			rdpTx = new RDPTransport(cfg)
			{
				IncomingDataHandler = HandleRdpRead,
				OutgoingDataHandler = HandleRdpWrite,
				IncomingPingHandler = HandleRdpPing,
				ReliableErrorHandler = HandleDisconnection
			};

			rdpTx.Init();
			
			var connectEvt = new BitSwarmEvent(BitSwarmEvent.UDP_CONNECT, new Dictionary<string, object>() { { EventParam.Success, true } });
			bitSwarm.Dispatcher.DispatchEvent(connectEvt);

			// Must be set before the timer starts: its due time is 0, and a stale or zero
			// timestamp would make the first check see a huge idle gap and disconnect.
			lastUdpPacketTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

			// Runs at once, then every 4000 ms.
			timeoutCheckTask = new Timer(TimeoutCheckRunner, null, 0, KEEP_ALIVE_SECONDS * 1000); // task every 4sec
		}
		
		void StartTimer()
		{
			lock(syncLock)
				udpTimeout = new Timer(OnTimeout, null, RESPONSE_TIMEOUT, Timeout.Infinite);

		}
		
		void StopTimer()
		{
			lock(syncLock) 
				udpTimeout?.Dispose();
		}
		
		/// <summary>
		/// Runs on a timer thread when no handshake arrived within RESPONSE_TIMEOUT.
		/// </summary>
		void OnTimeout(object state)
		{
			udpTimeout?.Dispose();
			
			// Trigger new connection attempt
			if(connectionAttemptCount < MAX_RETRY)
			{
				connectionAttemptCount++;
				
				if(log.IsDebugEnabled)
					log.Debug("UDP Init Attempt: {0}", connectionAttemptCount);
					
				SendInitializationRequest();
			} 
			else 
			{
				// Also ends the read and write threads.
				CloseSocketAndCleanUp();
				connectionAttemptCount = 0;
				
				var evt = new BitSwarmEvent(BitSwarmEvent.UDP_CONNECT, new Dictionary<string, object>() { { EventParam.Success, false } });
				bitSwarm.Dispatcher.DispatchEvent(evt);
			}
		}

		
		void ReadLoop()
		{
			// Receive overwrites this with each sender's address; RDP still gets serverEndPoint.
			IPEndPoint endpoint = serverEndPoint.Address;

			while (true)
			{
				try
				{
					// Block here until there is data available, read it in a var dataBuff
					byte[] dataBuff = udpSocket.Receive(ref endpoint);

					// No additional signature, handle default UDP data
					if (rdpTx == null)
					{
						TriggerOnDataEvent(dataBuff, TxpMode.RAW_UDP);
					}
					else
					{
						// Update timestamp of last data reception
						lastUdpPacketTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

						rdpTx.DataReceived(dataBuff, serverEndPoint);
					}
				}
				catch (Exception e)
				{
					// Any exception ends the loop; closing the socket in CloseSocketAndCleanUp
					// makes Receive throw, which is how this thread stops.
					if (socketState != SocketState.Disconnected)
					{
						log.Warn("UDP Read Error: {0}, State: {1}", e.Message, socketState);
					} else if (log.IsDebugEnabled)
						log.Debug("UDP read interrupted by local socket close: {0}", e.Message);

					break;
				}
			}

			log.Info("Exiting UDP Read Loop");
		}

		void WriteLoop()
		{
			while (true)
			{
				try
				{
					// Take() blocks until new data is available
					byte[] dataBuff = outPacketQ.Take();
					udpSocket.Send(dataBuff);
				}
				catch (Exception e)
				{
					// This one socket error code is logged and skipped, keeping the loop alive;
					// any other exception ends it.
					if (e is SocketException sockEx && sockEx.ErrorCode == 40)
					{
						log.Warn("UDP Write Error: {0}, State: {1}", e.Message, socketState);
						continue;
					}

					if (socketState != SocketState.Disconnected)
					{
						log.Warn("UDP Write Error: {0}, State: {1}", e.Message, socketState);
					}
					else if (log.IsDebugEnabled)
						log.Debug("UDP write interrupted by local socket close: {0}", e.Message);
					
					break;
				}
			}
			log.Info("Exiting UDP Write Loop");
		}

		/** Server packet received */
		void TriggerOnDataEvent(byte[] data, TxpMode mode)
		{
			// Listeners get the transport type converted from the RDP mode.
			var tmpEvt = new SocketEvent(SocketEvent.DataReceived);
			tmpEvt.Params.Add(EventParam.Data, data);
			tmpEvt.Params.Add(EventParam.TxType, TransportTypeExt.FromRdpMode(mode));
			
			evtDispatcher.DispatchEvent(tmpEvt);
		}
		
		void TimeoutCheckRunner(object state)
		{
			try
			{
				long curTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
				
				// Integer division truncates: with the default 10, a 10999 ms gap gives 10 and
				// passes, while 11000 ms gives 11 and disconnects.
				if ((curTime - lastUdpPacketTime) / 1000 > maxUdpIdleSecs)
				{
					Disconnect(ClientDisconnectionReason.UDP_TIMEOUT, null);
				}
				else if (udpKeepAlive && rdpTx != null)
				{
					rdpTx.SendPing(serverEndPoint);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and swallowed so the timer keeps firing.
				log.Exception(LogLevel.WARN, ex.Message, ex);
			}
		}

		/** User-land RDP data has been received */
		void HandleRdpRead(byte[] data, EndPoint sender, TxpMode mode)
		{
			TriggerOnDataEvent(data, mode);
		}
		
		void HandleRdpWrite(byte[] data, EndPoint sender, TxpMode mode)
		{
			// RDP frames share the queue with plain writes, so a single thread writes to the
			// socket.
			Write(data);
		}
		
		void HandleRdpPing(EndPoint sender)
		{
			// Update timestamp of last data reception
			lastUdpPacketTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
		}
		
		void HandleDisconnection(string errMsg)
		{
			Disconnect(ClientDisconnectionReason.UNSTABLE_UDP_CONNECTION, errMsg);
		}
		
		void CloseSocketAndCleanUp()
		{
			// Set first, so the read and write threads see Disconnected when their blocked calls
			// fail and log at debug level instead of warning.
			socketState = SocketState.Disconnected;
			
			// Kill ping checker
			if (timeoutCheckTask != null) timeoutCheckTask.Dispose();
			
			// Kill udp init timer
			if (udpTimeout != null) udpTimeout.Dispose();
			
			// Close sockets
			try
			{
				if (udpSocket != null)
					udpSocket.Close();
				log.Info("UDP Socket closed");
				// Makes a write thread blocked in Take return, so it reaches the closed socket and
				// exits.
				outPacketQ.Add(Array.Empty<byte>());
			}
			catch (Exception ex)
			{
				log.Exception(LogLevel.WARN, "Error closing UDP socket", ex);
			}
		
		
		}
		
	}
}
