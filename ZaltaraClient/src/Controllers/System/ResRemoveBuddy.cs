/*
 * Removes a buddy from the local list after the server confirms it and fires a buddy-remove event
 * with the removed buddy; a failed response becomes a buddy error event.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Requests.Buddylist;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResRemoveBuddy : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				string bName = resp.Content.GetShortString(RemoveBuddyRequest.KEY_BUDDY_NAME);
				// A null result is logged as buddy not found, and no event fires.
				Buddy buddy = sollavo.BaseBuddyManager.RemoveBuddyByName(bName);

				if (buddy != null)
				{
					// Event dispatch
					IDictionary<string, object> evtParams = new Dictionary<string, object>();
					evtParams[EventParam.Buddy] = buddy;

					sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_REMOVE, evtParams));
				}
				else
				{
					log.Warn("RemoveBuddy failed; buddy not found: {0}", bName);
				}
			}
			else
			{
				// Handle error
				DispatchError(sollavo, SOLLAVOBuddyEvent.BUDDY_ERROR, resp);
			}
		}
	}
}
