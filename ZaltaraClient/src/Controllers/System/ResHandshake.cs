/*
 * Forwards the handshake response content to sollavo.HandleHandShake, which does all the handling.
 */
using Zaltara.Client.BitSwarm.IO;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResHandshake : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			sollavo.HandleHandShake(resp.Content);
		}
	}
}
