/*
 * Applies buddy variable changes from the server either to the local user's own buddy variables or
 * to a buddy found by name. It then fires a variables-update event listing the changed variable
 * names. Changes to a buddy raise the event only while the local user is online. An unknown target
 * is logged and dropped, and a failed response becomes a buddy error event.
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
	internal class ResSetBuddyVariables : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				ISFSObject sfso = resp.Content;
				string buddyName = sfso.GetShortString(SetBuddyVariablesRequest.KEY_BUDDY_NAME);
				ISFSArray varData = sfso.GetSOLLAVOArray(SetBuddyVariablesRequest.KEY_BUDDY_VARS);

				BaseBuddy buddy = (BaseBuddy)sollavo.BaseBuddyManager.GetBuddyByName(buddyName);
				bool isMe = (buddyName == sollavo.MySelf.Name);
				List<string> changedVarNames = new List<string>();
				List<BuddyVariable> temp = new List<BuddyVariable>();
				bool ok = true;

				// All variables are parsed before any are applied, so the name list and the stored
				// values come from the same pass; two entries, for example, yield two names in
				// arrival order.
				for (int i = 0; i < varData.Size(); i++)
				{
					BuddyVariable variable = SOLLAVOBuddyVariable.FromSOLLAVOArray(varData.GetSOLLAVOArray(i));
					temp.Add(variable);
					changedVarNames.Add(variable.Name);
				}

				// Set my variables or buddy variables
				if (isMe)
				{
					sollavo.BaseBuddyManager.SetMyVariables(temp);
				}
				else if (buddy != null)
				{
					buddy.SetVariables(temp);
					// A buddy's variables are stored even when the event is suppressed, so the
					// local copy stays current while the local user is offline.
					ok = sollavo.BaseBuddyManager.MyOnlineState;
				}
				else
				{
					// Unlike the other handlers, this one logs through sollavo.Logger.
					sollavo.Logger.Warn("Unexpected; target of BuddyVariables update not found: {0}", buddyName);
					return;
				}

				// Dispatch events
				if (ok)
				{
					IDictionary<string, object> evtParams = new Dictionary<string, object>();
					evtParams[EventParam.IsItMe] = isMe;
					evtParams[EventParam.ChangedVars] = changedVarNames;
					evtParams[EventParam.Buddy] = buddy;
					sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_VARIABLES_UPDATE, evtParams));
				}
				// No change
				else
				{
					return;
				}
			}
			else
			{
				// Event dispatch
				DispatchError(sollavo, SOLLAVOBuddyEvent.BUDDY_ERROR, resp);
			}
		}
	}
}
