using Zaltara.Client.BitSwarm.IO;

namespace Zaltara.Client.BitSwarm
{
    /// <summary>
    /// Handle all Input/Output channels traffic
    /// </summary>
    interface IOHandler
    {
        /// <summary>
        /// Receives raw byte arrays together with the transport they arrived on.
        /// </summary>
        void OnDataRead(byte[] byteData, TransportType txType);
        void OnDataWrite(IRequest request);
        IProtocolCodec Codec { get; }
    }
}
