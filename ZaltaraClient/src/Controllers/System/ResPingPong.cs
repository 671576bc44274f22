/*
 * Completes a lag-measurement round trip. The lag monitor computes the latest lag value, which is
 * dispatched in a ping-pong event together with the monitor's minimum and maximum. Without a lag
 * monitor the response is ignored.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Util.Monitor;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResPingPong : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (sollavo.LagMonitor != null)
			{
				double lagValue = sollavo.LagMonitor.OnPingPong();

				// Dispatch event
				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.LagValue] = new LagValue(lagValue, sollavo.LagMonitor.MinValue, sollavo.LagMonitor.MaxValue);

				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.PING_PONG, evtParams));
			}
			else
			{
				return;
			}
		}
	}
}
