/*
 * Handles a user dropping out of the session. It removes the user from every room and from the
 * global user list, then raises one USER_EXIT_ROOM event per room the user had been in.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    internal class ResUserLost : BaseResponseHandler 
    {

        private static readonly string KEY_USER_ID = "u";


        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            int userId = (int)resp.Content.GetInt(KEY_USER_ID);
            User u = sollavo.BaseUserManager.GetUserById(userId);
            // Unknown ids are ignored with no warning and no event.
            if (u != null)
            {
                // The room list is captured before the user is removed, so the events can still
                // name each room.
                IList<Room> roomList = sollavo.BaseRoomManager.GetUserRooms(u);

                // remove him from all rooms and global user map
                sollavo.BaseRoomManager.RemoveUser(u);
                sollavo.BaseUserManager.RemoveUser(u);

                // Generate event
                foreach (Room room in roomList)
                {
                    IDictionary<string, object> evtParams = new Dictionary<string, object>();
                    evtParams[EventParam.User] = u;
                    evtParams[EventParam.Room] = room;
                    // WasLastJoined is always false in this path; one event is raised per room in
                    // the captured list, or none if that list is empty.
                    evtParams[EventParam.WasLastJoined] = false;

                    sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.USER_EXIT_ROOM, evtParams));
                }
            }
        }
    }
}
