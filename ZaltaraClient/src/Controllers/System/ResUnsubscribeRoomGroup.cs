/*
 * On a successful unsubscribe, removes the group from the room manager and raises
 * ROOM_GROUP_UNSUBSCRIBE with the group id. A failed reply raises ROOM_GROUP_UNSUBSCRIBE_ERROR
 * instead.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    internal class ResUnsubscribeRoomGroup : BaseResponseHandler 
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            if (IsSuccess(resp))
            {
                string groupId = resp.Content.GetString(UnsubscribeRoomGroupRequest.KEY_GROUP_ID);

                if (!sollavo.BaseRoomManager.ContainsGroup(groupId))
                {
                    // A group that was not subscribed only logs a warning; RemoveGroup and the
                    // event still run.
                    log.Warn("SubscribeRoomGroup: Group {0} not subscribed", groupId);
                }

                sollavo.BaseRoomManager.RemoveGroup(groupId);

                IDictionary<string, object> evtParams = new Dictionary<string, object>();
                evtParams[EventParam.GroupId] = groupId;

                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_GROUP_UNSUBSCRIBE, evtParams));
            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, resp);
            }

        }
    }
}
