/*
 * Adds a user who entered a room to the local room, creating or reusing that user through the
 * global user manager, then raises USER_ENTER_ROOM. Messages for unknown rooms are dropped without
 * a warning.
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
    internal class ResUserEnterRoom : BaseResponseHandler 
    {

        private static readonly string KEY_ROOM_ID = "r";
        private static readonly string KEY_USER = "u";

        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject par = resp.Content;

            // The cast requires the user manager to be the global manager type, the one providing
            // GetOrCreateUser.
            SOLLAVOGlobalUserManager globalUm = (SOLLAVOGlobalUserManager) sollavo.BaseUserManager;

            BaseRoom room = (BaseRoom) sollavo.BaseRoomManager.GetRoomById(par.GetInt(KEY_ROOM_ID).Value);

            if (room != null) 
            {
                ISFSArray userData = par.GetSOLLAVOArray(KEY_USER);

                // Add new user to room
                User user = globalUm.GetOrCreateUser(userData,room);

                // The room is passed to GetOrCreateUser as well, and AddUser then places the user
                // in this room before the event is raised.
                room.AddUser(user);

                // Generate event
                IDictionary<string, object> evtParams = new Dictionary<string, object>();

                evtParams[EventParam.User] = user;
                evtParams[EventParam.Room] = room;

                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.USER_ENTER_ROOM, evtParams));
            }
        }
    }
}
