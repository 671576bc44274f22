/*
 * Immutable result of one packet-reading step: the PacketReadState reached and the bytes produced,
 * both fixed in the constructor.
 */
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    class ProcessedPacket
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
            get
            {
                return data;
            }
        }

        public PacketReadState State
        {
            get
            {
                return state;
            }
        }
    }
}
