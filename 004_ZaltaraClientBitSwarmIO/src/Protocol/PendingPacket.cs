/*
 * Pairs a decoded PacketHeader with a buffer of any type that can be set later. ToString appends
 * the buffer's text to the header's and adds nothing while the buffer is null.
 */
using System;


namespace Zaltara.Client.BitSwarm.IO.Protocol
{
	internal class PendingPacket
	{
		private readonly PacketHeader header;
		private Object buffer;

		public PendingPacket(PacketHeader header)
		{
			this.header = header;
		}

		public PacketHeader Header
		{
			get { return header; }
		}

		public Object Buffer
		{
			get { return buffer; }
			set { buffer = value; }
		}

		/// <summary>
		/// Used for debug purposes
		/// </summary>
		public override string ToString()
		{
			return header.ToString() + buffer?.ToString();
		}
	}
}
