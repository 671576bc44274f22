/*
 * On a successful group subscription, registers the group with the room manager and merges the
 * room list sent with the reply. It then raises ROOM_GROUP_SUBSCRIBE with the group id and the
 * manager's rooms for that group. A failed reply raises ROOM_GROUP_SUBSCRIBE_ERROR instead.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    internal class ResSubscribeRoomGroup : BaseResponseHandler 
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            if (IsSuccess(resp))
            {
                ISFSObject resObj = resp.Content;

                string groupId = resObj.GetString(SubscribeRoomGroupRequest.KEY_GROUP_ID);

                if (sollavo.BaseRoomManager.ContainsGroup(groupId))
                {
                    // An already subscribed group only logs a warning; AddGroup, the room update
                    // and the event still run.
                    log.Warn("SubscribeRoomGroup: Group {0} already subscribed", groupId);
                }

                sollavo.BaseRoomManager.AddGroup(groupId);

                ISFSArray roomList = resObj.GetSOLLAVOArray(SubscribeRoomGroupRequest.KEY_ROOM_LIST);
                sollavo.BaseRoomManager.UpdateRoomList(roomList);


                IDictionary<string, object> evtParams = new Dictionary<string, object>();
                evtParams[EventParam.GroupId] = groupId;
                // NewRooms is read back from the manager after UpdateRoomList, so it reflects the
                // manager's state after the merge.
                evtParams[EventParam.NewRooms] = sollavo.BaseRoomManager.GetRoomListFromGroup(groupId);

                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_GROUP_SUBSCRIBE, evtParams));
            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.ROOM_GROUP_SUBSCRIBE_ERROR, resp);
            }

        }
    }
}
