/*
 * On success, builds a Buddy from the reply, adds it to the client's buddy manager and dispatches
 * BUDDY_ADD with it; otherwise dispatches BUDDY_ERROR.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Requests.Buddylist;

namespace Zaltara.Client.Controllers.System
{
    class ResAddBuddy : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {
                // Get Buddy
                var res = resp.Content;
                Buddy buddy = SOLLAVOBuddy.FromSOLLAVOArray(res.GetSOLLAVOArray(AddBuddyRequest.KEY_BUDDY_NAME));

                // Update BuddyList
                sollavo.BaseBuddyManager.AddBuddy(buddy);

                // Make event
                IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.Buddy, buddy } };
                // Dispatched after AddBuddy, so listeners already find the buddy in the manager.
                sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_ADD, args));
            }
            else
            {
                DispatchError(sollavo, SOLLAVOBuddyEvent.BUDDY_ERROR, resp);
            }
        }
    }
}
