/*
 * Forwards the logout response content to sollavo.HandleLogout, which does all the handling.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResLogout : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			sollavo.HandleLogout(resp.Content);
		}
	}
}
