using Zaltara.Client.BitSwarm.IO;

namespace Zaltara.Client.BitSwarm
{

    /// <summary>
    /// This intefrac is controller extensions message specification
    /// </summary>
    interface IController
    {
        /// <summary>
        /// Controller id; responses expose a matching ControllerId to compare against.
        /// </summary>
        int Id { get; }
        void HandleMessage(IResponse resp);
    }
}
