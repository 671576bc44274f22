using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// Request sent over the UDP transport
    /// </summary>
    class UdpRequest : Request
    {

        public UdpRequest(byte id, short cid)
            : base(id, cid)
        {
            Transport = TransportType.UDP;
        }
    }
}
