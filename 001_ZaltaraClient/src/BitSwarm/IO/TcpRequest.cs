namespace Zaltara.Client.BitSwarm.IO
{
	internal class TcpRequest : Request
	{
		public TcpRequest(byte id, short cid) : base(id, cid)
		{
			Transport = TransportType.TCP;
		}
	}
}
