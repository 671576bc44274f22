using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResQuickJoinGame : BaseResponseHandler
	{
		/// <summary>
		/// On success nothing happens here; a successful quick join is reported through the normal
		/// join response.
		/// </summary>
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			// Handle server error; fire ROOM_JOIN_ERROR
			if (!IsSuccess(resp))
			{
				// Event dispatch
				DispatchError(sollavo, SOLLAVOEvent.ROOM_JOIN_ERROR, resp);
			}
		}
	}
}
