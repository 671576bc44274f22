/*
 * Applies a change of room capacity. On success it finds the room by id, has the room manager set
 * the new user and spectator sizes, and dispatches ROOM_CAPACITY_CHANGE with that room. A server
 * error becomes ROOM_CAPACITY_CHANGE_ERROR.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    class ResChangeRoomCapacity : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {
                Entities.Data.ISFSObject res = resp.Content;
                int roomId = res.GetInt(ChangeRoomCapacityRequest.KEY_ROOM).Value;

                BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);

                if (room != null)
                {
                    // Passes the user size first and the spectator size second. The event then
                    // carries the same room instance that the manager updated.
                    sollavo.BaseRoomManager.ChangeRoomCapacity(room, res.GetInt(ChangeRoomCapacityRequest.KEY_USER_SIZE).Value, res.GetInt(ChangeRoomCapacityRequest.KEY_SPEC_SIZE).Value);
                    IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.Room, room } };
                    sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_CAPACITY_CHANGE, args));
                }
                else
                {
                    // An unknown room id is only logged, and no event is sent.
                    log.Warn("Room not found, id: {0}; Room capacity change failed", roomId);
                }

            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.ROOM_CAPACITY_CHANGE_ERROR, resp);
            }
        }
    }
}
