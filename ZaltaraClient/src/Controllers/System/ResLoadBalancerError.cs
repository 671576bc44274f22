/*
 * Turns any load-balancer error response into a ClusterEvent.LOAD_BALANCER_ERROR with no
 * parameters, ignoring the response content.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResLoadBalancerError : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			sollavo.DispatchEvent(new ClusterEvent(ClusterEvent.LOAD_BALANCER_ERROR));
		}
	}
}
