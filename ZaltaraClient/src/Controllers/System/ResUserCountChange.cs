/*
 * Updates a known room's user and spectator counts from a server message and raises
 * USER_COUNT_CHANGE with the room and both counts. Messages for rooms not held locally are ignored
 * without any log entry.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Controllers.System
{
    /// <summary>
    /// This response handler deals with changes of the "USER" and "SPECTATOR" counts of a Room.
    /// </summary>
    internal class ResUserCountChange : BaseResponseHandler 
    {

        private static readonly string KEY_ROOM_ID = "r";
        private static readonly string KEY_USER_COUNT = "uc";
        private static readonly string KEY_SPECTATOR_COUNT = "sc";


        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject par = resp.Content;

            // .Value throws if the room id is missing, before any lookup happens.
            BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(par.GetInt(KEY_ROOM_ID).Value);
            if (room != null)
            {
                // Counts arrive as shorts and are widened to int.
                int uCount = par.GetShort(KEY_USER_COUNT).Value;
                // The spectator count is optional and defaults to 0. A message carrying only uc=12
                // therefore leaves UserCount at 12 and SpectatorCount at 0.
                int sCount = 0;

                if (par.ContainsKey(KEY_SPECTATOR_COUNT))
                {
                    sCount = par.GetShort(KEY_SPECTATOR_COUNT).Value;
                }

                // Both counts are overwritten, so a message without the spectator key resets
                // SpectatorCount to 0.
                room.UserCount = uCount;
                room.SpectatorCount = sCount;

                // Redispatch event
                IDictionary<string, object> evtParams = new Dictionary<string, object>();
                evtParams[EventParam.Room] = room;
                evtParams[EventParam.UserCount] = uCount;
                evtParams[EventParam.SpecCount] = sCount;

                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.USER_COUNT_CHANGE, evtParams));
            }
        }

    }
}
