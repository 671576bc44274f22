/*
 * Applies server-sent room variable updates to the local copy of a room, then notifies listeners
 * with the room and the names of the changed variables. Each list entry is decoded into a variable
 * and set on the room in list order.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    internal class ResSetRoomVariables : BaseResponseHandler 
    {

        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            ISFSObject par = resp.Content;
            // Casting the nullable result throws when no room id is present.
            int roomId = (int)par.GetInt(SetRoomVariablesRequest.KEY_VAR_ROOM);
            ISFSArray varList = par.GetSOLLAVOArray(SetRoomVariablesRequest.KEY_VAR_LIST);

            BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);

            List<string> names = new List<string>();

            if (room != null)
            {
                for (int i = 0; i < varList.Size(); i++)
                {
                    RoomVariable rv = SOLLAVORoomVariable.FromSOLLAVOArray(varList.GetSOLLAVOArray(i));
                    room.SetVariable(rv);

                    // Keep the names of the updated variables
                    names.Add(rv.Name);
                }

                // Names are collected in arrival order, so a variable sent twice appears twice in
                // ChangedVars.
                IDictionary<string, object> evtParams = new Dictionary<string, object>();
                evtParams[EventParam.ChangedVars] = names;
                evtParams[EventParam.Room] = room;

                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_VARIABLES_UPDATE, evtParams));
            }
            else
            {
                // An unknown room id produces only a warning; no variables are stored and no event
                // is raised.
                log.Warn("RoomVariablesUpdate, unknown Room id: {0}", roomId);
            }

        }
    }
}
