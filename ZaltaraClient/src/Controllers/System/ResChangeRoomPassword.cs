/*
 * Applies a change to a room's password state. On success, the boolean read under KEY_PASS is
 * passed to the room manager for the room found by id, and ROOM_PASSWORD_STATE_CHANGE is
 * dispatched. A server error becomes ROOM_PASSWORD_STATE_CHANGE_ERROR.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    class ResChangeRoomPassword : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {
                Entities.Data.ISFSObject res = resp.Content;
                int roomId = res.GetInt(ChangeRoomPasswordStateRequest.KEY_ROOM).Value;

                BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);

                if (room != null)
                {
                    // The event carries the same room instance that was passed to the manager.
                    sollavo.BaseRoomManager.ChangeRoomPasswordState(room, res.GetBool(ChangeRoomPasswordStateRequest.KEY_PASS).Value);
                    IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.Room, room } };
                    sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_PASSWORD_STATE_CHANGE, args));
                }
                else
                {
                    // An unknown room id is only logged, so listeners receive no event for this
                    // reply.
                    log.Warn("Room not found, id: {0}; Room password change failed", roomId);
                }

            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.ROOM_PASSWORD_STATE_CHANGE_ERROR, resp);
            }
        }
    }
}
