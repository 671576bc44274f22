/*
 * On success, builds a room from the reply, links it to the client's room manager, adds it there
 * and dispatches ROOM_ADD; otherwise dispatches ROOM_CREATION_ERROR.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    class ResCreateRoom : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {
                var res = resp.Content;
                // Set room manager
                BaseRoomManager roomManager = sollavo.BaseRoomManager;

                // Create room instance
                BaseRoom room = SOLLAVORoom.FromSOLLAVOArray(res.GetSOLLAVOArray(CreateRoomRequest.KEY_ROOM));
                // Set before AddRoom, so the room already refers to its manager when it is stored
                // and handed to listeners.
                room.RoomManager = roomManager;

                // Save
                roomManager.AddRoom(room);

                // Make event
                IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.Room, room } };
                // Listeners receive the same instance that the manager stores.
                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_ADD, args));
            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.ROOM_CREATION_ERROR, resp);
            }
        }
    }
}
