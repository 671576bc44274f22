/*
 * Immutable holder for one IOHandler, supplied at construction and read through IoHandler.
 */
namespace Zaltara.Client.BitSwarm.IO
{
    internal sealed class ClientCoreConfig
    {
        private readonly IOHandler ioHandler;

        public ClientCoreConfig(IOHandler ioHandler)
        {
            this.ioHandler = ioHandler;
        }

        public IOHandler IoHandler { get => ioHandler; }
    }
}
