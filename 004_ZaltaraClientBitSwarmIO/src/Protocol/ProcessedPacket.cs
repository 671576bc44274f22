/*
 * Immutable pair of a PacketReadState and a byte array. The array is stored by reference, not
 * copied.
 */
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
	internal class ProcessedPacket
	{
		private readonly byte[] data;
		private readonly PacketReadState state;

		public ProcessedPacket(PacketReadState state, byte[] data)
		{
			this.state = state;
			this.data = data;
		}

		public byte[] Data
		{
			get { return data; }
		}

		public PacketReadState State
		{
			get { return state; }
		}
	}
}
