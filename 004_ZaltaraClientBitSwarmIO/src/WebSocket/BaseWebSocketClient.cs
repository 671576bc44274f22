/*
 * Base for WebSocket transports. Subclasses supply UseWSS and ProcessState, and GetServerUri
 * builds the endpoint from them.
 */
using System;

namespace Zaltara.Client.BitSwarm.IO.WebSocket
{
	internal abstract class BaseWebSocketClient: BaseSocketClient
	{
		public BaseWebSocketClient(BitSwarmClient bitSwarm) : base(bitSwarm)
		{
		}
		
		public abstract bool UseWSS
		{
			get;
			set;
		}
		
		public abstract void ProcessState();
		
		#region Protected methods
		
		protected Uri GetServerUri(string host, int port)
		{
			string protocol = UseWSS ? "wss" : "ws";
			return new Uri(string.Format("{0}://{1}:{2}/WebServices/websocket", protocol, host, port));
		}
		
		#endregion
	}
}
