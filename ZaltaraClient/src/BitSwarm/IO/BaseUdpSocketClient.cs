using Zaltara.Client.BitSwarm.IO.Protocol;

namespace Zaltara.Client.BitSwarm.IO
{
    /**
     * Defines the additional methods necessary to handle UDP connections besides fundamental socket operations  
     */
    internal abstract class BaseUdpSocketClient : BaseSocketClient
    {
        public BaseUdpSocketClient(BitSwarmClient bitSwarm) : base(bitSwarm) { }

        /// <summary>
        /// Kept separate from IsConnected because UDP initialisation runs on its own after the
        /// socket connects.
        /// </summary>
        public abstract bool IsUdpInited { get; }
    }
}
