using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// Request sent over the UDP transport
    /// </summary>
    class UdpRequest : Request
    {

        public UdpRequest(byte cid, short id)
            : base(cid, id)
        {
            Transport = TransportType.UDP;
        }
    }
}
