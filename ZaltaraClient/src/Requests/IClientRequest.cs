using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// The IClientRequest classes support the development of custom client-server communication.
    /// </summary>
    public interface IClientRequest
    {
		int TargetController
        {
            get;
        }

		TransportType TransportType
        {
            get;
        }


        /// <summary>
        /// The request being sent. TargetController and TransportType describe how it is routed.
        /// </summary>
        IRequest Request
        {
            get;
        }
    }
}
