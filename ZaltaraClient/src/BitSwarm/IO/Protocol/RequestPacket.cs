/*
 * Immutable outgoing packet: a header, the body bytes and the transport type chosen for sending,
 * all set in the constructor and exposed read-only; the body array is stored by reference.
 */
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    class RequestPacket
    {
        private readonly PacketHeader header;
        private readonly byte[] body;
        private readonly TransportType txType;

        public RequestPacket(PacketHeader header, byte[] body, TransportType txType)
        {
            this.header = header;
            this.body = body;
            this.txType = txType;
        }

        public PacketHeader Header
        {
            get
            {
                return header;
            }
        }
        public byte[] Body
        {
            get
            {
                return body;
            }
        }
        public TransportType TxType
        {
            get
            {
                return txType;
            }
        }
    }
}
