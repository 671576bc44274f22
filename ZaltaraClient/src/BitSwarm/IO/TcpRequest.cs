/*
 * Request whose transport is fixed to TCP at construction.
 */
namespace Zaltara.Client.BitSwarm.IO
{
	internal class TcpRequest : Request
	{
		public TcpRequest(byte cid, short id) : base(cid, id)
		{
			Transport = TransportType.TCP;
		}
	}
}
