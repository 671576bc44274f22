/*
 * Event type for socket-level notifications; string constants name the five event kinds used by
 * the socket clients, and parameters travel in the base ApiEvent dictionary.
 */
using System.Collections.Generic;
using Zaltara.Client.Core;

namespace Zaltara.Client.BitSwarm.IO
{
	
	/** @private */
	internal class SocketEvent : ApiEvent
    {
		

		public static readonly string DataReceived = "DataReceived";
		public static readonly string Error  = "Error";
		public static readonly string Connected  = "Connected";
		public static readonly string Disconnected = "Disconnected";
		public static readonly string UdpHandshake = "UdpHandshake";
		
		public SocketEvent(string type) : base(type, null)
		{
		}
		
		
		public SocketEvent(string type, IDictionary<string, object> parameters) : base(type, parameters)
		{
		}
		
		
	}
}
