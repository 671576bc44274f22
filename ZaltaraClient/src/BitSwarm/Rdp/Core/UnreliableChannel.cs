/*
 * Unreliable ordered channel. Incoming packets are delivered only when newer than the last
 * delivered sequence id, and outgoing packets get the next sequence id before going to the
 * transport.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
	internal class UnreliableChannel : BaseChannel
	{
		private volatile int lastDispatchedSeqId = -1;

		public UnreliableChannel(ITransport transport) : base(transport) { }

		public override void Destroy() { }

		public override void DataReceived(UDPData data)
		{
			var buff = data.Buff;
			var seqId = buff.GetInt32();

			// With last id 5, seq 7 is delivered and becomes the last id; a late 6 then gives 6 -
			// 7 = -1 and is dropped. The starting value of -1 lets seq 0 through.
			if (seqId - lastDispatchedSeqId > 0)
			{
				var bytes = new byte[buff.Capacity() - buff.Position()];
				buff.Get(bytes, 0, bytes.Length);

				var packet = new RDPacket(data.Header, null, seqId, bytes);
				packet.SetEndPoint(data.EndPoint);

				lastDispatchedSeqId = seqId;
				transport.AddInBytes(bytes.Length);
				transport.AddInPacket();

				transport.IncomingDataHandler(packet.GetData(), packet.GetEndPoint(), TxpMode.UNRELIABLE_ORDERED);
			}
			else
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Unreliable packet discarded: {0}", seqId);
				}
			}
		}

		public override void SendData(RDPacket packet)
		{
			packet.SetSeqId(NextOutSeq());
			var buff = preparePacketForSending(packet);

			transport.AddOutBytes(buff.Array().Length);
			transport.AddOutPacket();

			transport.OutgoingDataHandler(buff.Array(), packet.GetEndPoint(), TxpMode.UNRELIABLE_ORDERED);
		}

		/// <summary>
		/// This channel hands packets to the transport directly, and both dispatch overloads throw.
		/// </summary>
		internal override void DispatchPacket(RDPacket packet)
		{
			throw new System.Exception("Not suppoerted");
		}

		internal override void DispatchPacket(RDPacket packet, int fragCount)
		{
			throw new System.Exception("Not suppoerted");
		}
	}
}
