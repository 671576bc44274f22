/*
 * Rebuilds the local buddy list from the server's initialisation response. It clears the buddy
 * manager, adds every serialized buddy, stores the optional buddy states and the local user's own
 * buddy variables, marks the manager initialised and fires a list-init event. A failed response
 * becomes a buddy error event instead.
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
	internal class ResInitBuddyList : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				ISFSObject sfso = resp.Content;

				// Get buddies
				ISFSArray buddies = sfso.GetSOLLAVOArray(InitBuddyListRequest.KEY_BLIST);
				// Get my variables
				ISFSArray myVars = sfso.GetSOLLAVOArray(InitBuddyListRequest.KEY_MY_VARS);
				// Ge userstates
				ICollection<string> states = sfso.GetShortStringArray(InitBuddyListRequest.KEY_BUDDY_STATES);

				// Clearing first makes this a full replacement rather than a merge, so a repeated
				// init response leaves no stale buddies behind.
				sollavo.BaseBuddyManager.ClearAll();

				for (int i = 0; i < buddies.Size(); i++)
				{
					Buddy buddy = SOLLAVOBuddy.FromSOLLAVOArray(buddies.GetSOLLAVOArray(i));
					sollavo.BaseBuddyManager.AddBuddy(buddy);
				}

				// The states array is optional; it is copied into a new list only when present.
				if (states != null)
				{
					sollavo.BaseBuddyManager.BuddyStates = new List<string>(states);
				}

				IList<BuddyVariable> temp = new List<BuddyVariable>();
				for (int i = 0; i < myVars.Size(); i++)
				{
					temp.Add(SOLLAVOBuddyVariable.FromSOLLAVOArray(myVars.GetSOLLAVOArray(i)));
				}

				sollavo.BaseBuddyManager.SetMyVariables(temp);

				// The flag is set only after buddies and variables are stored, so init-event
				// listeners see a fully populated manager.
				sollavo.BaseBuddyManager.IsInited = true;

				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.BuddyList] = sollavo.BaseBuddyManager.BuddyList;
				evtParams[EventParam.MyBuddyVars] = sollavo.BaseBuddyManager.GetMyVariables();

				sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_LIST_INIT, evtParams));
			}
			else
			{
				DispatchError(sollavo, SOLLAVOBuddyEvent.BUDDY_ERROR, resp);
			}
		}
	}
}
