/*
 * Applies a server notice that a buddy, or the local user, changed online state, then fires a
 * buddy online-state event. For the local user it only resynchronises the buddy manager's own
 * online flag. For a buddy it stores the server id and sets the reserved online variable, and it
 * clears the buddy's volatile variables when the buddy left the server. Buddy changes raise the
 * event only while the local user is online. An unknown buddy name is logged and ignored, and a
 * failed response becomes a buddy error event.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Requests.Buddylist;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResGoOnline : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				// Handle Buddylist
				ISFSObject sfso = resp.Content;

				string buddyName = sfso.GetShortString(GoOnlineRequest.KEY_BUDDY_NAME);

				BaseBuddy buddy = (BaseBuddy)sollavo.BaseBuddyManager.GetBuddyByName(buddyName);
				bool isMe = (buddyName == sollavo.MySelf.Name);
				int onlineState = sfso.GetByte(GoOnlineRequest.KEY_ONLINE).Value;
				// Only the ONLINE value counts as online; any other state byte yields false.
				bool isOnline = onlineState == BuddyOnlineState.ONLINE;
				bool ok = true;

				// Update My status
				if (isMe)
				{
					if (sollavo.BaseBuddyManager.MyOnlineState != isOnline)
					{
						log.Warn("Unexpected: MyOnlineState is not in synch with the server; updating to: {0}", isOnline);
						sollavo.BaseBuddyManager.MyOnlineState = isOnline;
					}
				}
				//Update Buddy status
				else if (buddy != null)
				{
					buddy.Id = sfso.GetInt(GoOnlineRequest.KEY_BUDDY_ID).Value;

					// Set "online" flag
					BuddyVariable varObj = new SOLLAVOBuddyVariable(ReservedBuddyVariables.BV_ONLINE, isOnline);
					buddy.SetVariable(varObj);

					if (onlineState == BuddyOnlineState.LEFT_THE_SERVER)
					{
						buddy.ClearVolatileVariables();
					}

					// Make sure the change is ON
					ok = sollavo.BaseBuddyManager.MyOnlineState;
				}
				else
				{
					log.Warn("GoOnline error, buddy not found: {0}, in local BuddyList", buddyName);
					return;
				}

				// Dispatch events
				if (ok)
				{
					IDictionary<string, object> evtParams = new Dictionary<string, object>();
					// Buddy holds whatever the name lookup returned; on the local-user path that
					// result is not checked.
					evtParams[EventParam.Buddy] = buddy;
					evtParams[EventParam.IsItMe] = isMe;
					sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_ONLINE_STATE_CHANGE, evtParams));
				}
				// No change or error in change
				else
				{
					return;
				}
			}
			else
			{
				//A rare server error occurred
				DispatchError(sollavo, SOLLAVOBuddyEvent.BUDDY_ERROR, resp);
			}
		}
	}
}
