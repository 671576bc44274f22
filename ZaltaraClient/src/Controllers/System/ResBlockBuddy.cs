/*
 * Applies the server's reply to a block or unblock of a buddy. On success it either stores the
 * full buddy object carried in the reply, or updates the blocked flag of the buddy already in the
 * local list, and then dispatches BUDDY_BLOCK. A reply that names an unknown buddy and carries no
 * buddy object is only logged.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests.Buddylist;

namespace Zaltara.Client.Controllers.System
{
    class ResBlockBuddy : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {

                ISFSObject res = resp.Content;
                string buddyName = res.GetShortString(BlockBuddyRequest.KEY_BUDDY_NAME);

                // Looked up first so the second branch can use it. The first branch replaces it
                // with the object built from the reply.
                BaseBuddy buddy = (BaseBuddy)sollavo.BaseBuddyManager.GetBuddyByName(buddyName);

                // The online buddy sent a new buddy object
                if (res.ContainsKey(BlockBuddyRequest.KEY_BUDDY))
                {
                    buddy = SOLLAVOBuddy.FromSOLLAVOArray(res.GetSOLLAVOArray(BlockBuddyRequest.KEY_BUDDY));
                    sollavo.BaseBuddyManager.AddBuddy(buddy);
                }
                // Pick the buddy object in the cached buddylist and update his block state
                else if (buddy != null)
                {
                    buddy.IsBlocked = res.GetBool(BlockBuddyRequest.KEY_BUDDY_BLOCK_STATE).Value;
                }
                else
                {
                    log.Warn("BlockBuddy failed; buddy not found: {0}, in local BuddyList", buddyName);
                    // Returns before any event is built, so listeners receive neither BUDDY_BLOCK
                    // nor BUDDY_ERROR in this case.
                    return;
                }

                // Make event
                IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.Buddy, buddy } };
                sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_BLOCK, args));
            }
            else
            {
                DispatchError(sollavo, SOLLAVOBuddyEvent.BUDDY_ERROR, resp);
            }

        }
    }
}
