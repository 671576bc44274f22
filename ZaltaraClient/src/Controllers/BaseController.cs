/*
 * Supplies what every controller shares: its numeric id, the BitSwarmClient and a logger, plus a
 * default HandleMessage that only logs the response.
 */
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.Controllers
{
    class BaseController : IController
    {
        private readonly int id;
        protected readonly ILogger log;
        protected readonly BitSwarmClient bitSwarm;    // Provides access to main sfsobjects (socket, loggedUser)

        public BaseController(int id, BitSwarmClient bitSwarm)
        {
            this.id = id;
            this.bitSwarm = bitSwarm;
            // GetType() returns the runtime subclass, so an AudioController logs under its own
            // type, not under BaseController.
            log = ServiceProvider.GetLogger(GetType());
        }

        public virtual void HandleMessage(IResponse resp)
        {
            log.Info("Controller got request: {0}", resp);
        }

        public int Id
        {
            get { return id; }
        }
    }
}
