/*
 * A Request whose transport is set to UDP on construction.
 */
namespace Zaltara.Client.BitSwarm.IO
{
	internal class UdpRequest: Request
	{
		public UdpRequest(byte cid, short id) :base(cid, id)
		{
			Transport = TransportType.UDP;
		}
	}
}
