/*
 * Abstract base for I/O handlers: it keeps the owning client plus a default packet encrypter and
 * compressor built from it. Each subclass supplies the codec and the read and write handling.
 */
namespace Zaltara.Client.BitSwarm.IO
{
    internal abstract class BaseIOHandler : IOHandler
    {
        private readonly IPacketEncrypter packetEncrypter;
        private readonly IPacketCompressor packetCompressor;
        private readonly BitSwarmClient bitSwarm;

        public abstract IProtocolCodec Codec { get; }

        public BaseIOHandler(BitSwarmClient bitSwarm)
        {
            // The encrypter keeps the client and reads its current CryptoKey on every call.
            packetEncrypter = new DefaultPacketEncrypter(bitSwarm);
            packetCompressor = new DefaultPacketCompressor();
            this.bitSwarm = bitSwarm;
        }

        public IPacketCompressor PacketCompressor { get => packetCompressor; }

        public IPacketEncrypter PacketEncrypter { get => packetEncrypter; }

        public BitSwarmClient BitSwarm { get => bitSwarm; }


        public abstract void OnDataRead(byte[] byteData, TransportType txType);


        public abstract void OnDataWrite(IRequest request);
    }
}
