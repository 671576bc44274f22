/*
 * Codec contract: it receives each decoded packet buffer with its transport and raw flag, accepts
 * requests to write, and returns its IOHandler.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm
{
    interface IProtocolCodec
    {
        void OnPacketRead(ByteBuffer byteData, TransportType txType, bool isRaw);
        void OnPacketWrite(IRequest request);
        IOHandler GetIOHandler();
    }
}
