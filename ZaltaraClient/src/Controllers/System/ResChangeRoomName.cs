/*
 * Applies a room rename. On success, the room found by id is renamed through the room manager, and
 * ROOM_NAME_CHANGE is dispatched with the room and its previous name. A server error becomes
 * ROOM_NAME_CHANGE_ERROR, and an unknown room id is only logged.
 */
using System;
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    class ResChangeRoomName : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {
                ISFSObject res = resp.Content;
                int roomId = res.GetInt(ChangeRoomNameRequest.KEY_ROOM).Value;

                BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);

                if (room != null)
                {
                    // Read before ChangeRoomName is called on this same room object, so the event
                    // can report the name the room had before the change.
                    String oldName = room.Name;
                    sollavo.BaseRoomManager.ChangeRoomName(room, res.GetShortString(ChangeRoomNameRequest.KEY_NAME));
                    IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.OldName, oldName }, { EventParam.Room, room } };
                    sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_NAME_CHANGE, args));
                }
                else
                {
                    log.Warn("Room not found, id: {0}; Room name change failed", roomId);
                }

            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.ROOM_NAME_CHANGE_ERROR, resp);
            }

        }
    }
}
