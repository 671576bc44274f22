/*
 * Builds a room list from search results and dispatches ROOM_FIND_RESULT with it. The reply is
 * read without a success check, and an empty array still produces an event with an empty list.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Requests;
using System.Collections.Generic;

namespace Zaltara.Client.Controllers.System
{
    class ResFindRooms : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            // Create rooms from list
            var res = resp.Content;

            var arr = res.GetSOLLAVOArray(FindRoomsRequest.KEY_FILTERED_ROOMS);
            IList<Room> rooms = new List<Room>();

            for (int i = 0; i < arr.Size(); i++)
            {
                BaseRoom room = SOLLAVORoom.FromSOLLAVOArray(arr.GetSOLLAVOArray(i));
                Room existingRoom = sollavo.BaseRoomManager.GetRoomById(room.Id);

                // Each result is a new object and is not added to the manager. Only IsJoined is
                // copied from a known room with the same id. For example, results for rooms 5 and
                // 9 while the client is joined to room 5 give room 5 IsJoined true.
                if (existingRoom != null)
                    room.IsJoined = existingRoom.IsJoined;

                rooms.Add(room);
            }

            IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.RoomList, rooms } };
            sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_FIND_RESULT, args));
        }
    }
}
