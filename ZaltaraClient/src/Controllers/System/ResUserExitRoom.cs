using System;
using Zaltara.Client.BitSwarm.IO;
using System.Collections.Generic;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    /// <summary>
    /// Handles a user leaving a room, including the client's own exit.
    /// </summary>
    internal class ResUserExitRoom : BaseResponseHandler 
    {

        private static readonly string KEY_ROOM_ID = "r";
        private static readonly string KEY_USER_ID = "u";

        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject par = resp.Content;

            int roomId = (int)par.GetInt(KEY_ROOM_ID);
            int userId = (int)par.GetInt(KEY_USER_ID);

            BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);
            User? user = sollavo.BaseUserManager.GetUserById(userId);

            if (room != null && user != null)
            {
                // This stays false for other users and for the client's own exit from a room not
                // marked joined.
                bool wasLastJoined = false;

                // remove the user from the room
                room.RemoveUser(user);

                // remove the user from global manager
                sollavo.BaseUserManager.RemoveUser(user);

                // The cleanup below applies only to the client's own exit from a room it had
                // joined.
                if (user.IsItMe && room.IsJoined)
                {

                    // This is read before IsJoined is cleared and LastJoinedRoom is reset, since
                    // both change what the check would return.
                    wasLastJoined = room.Equals(sollavo.LastJoinedRoom);
                    // mark the room as no longer joined
                    room.IsJoined = false;

                    // reset the last joined room
                    if (wasLastJoined || sollavo.GetJoinedRooms().Count == 0)
                    {
                        sollavo.LastJoinedRoom = null;
                    }

                    // remove the room from managed rooms when exited
                    if (!room.IsManaged)
                    {
                        sollavo.BaseRoomManager.RemoveRoom(room);
                    }

                    // stop the audio streaming session if it was bound to the exited room
                    if (sollavo.BaseAudioManager != null && sollavo.BaseAudioManager.IsStreaming(room))
                    {
                        sollavo.BaseAudioManager.StopStreamingSession();
                    }
                }




                // Generate event
                IDictionary<string, object> evtParams = new Dictionary<string, object>();
                evtParams[EventParam.User] = user;
                evtParams[EventParam.Room] = room;
                evtParams[EventParam.WasLastJoined] = wasLastJoined;

                sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.USER_EXIT_ROOM, evtParams));
            }
            else
            {

                // Notice: this can happen if the request is fired just before the user disconnects
                // In this case the server will continue to process the request, serialize the response and return a result
                log.Warn("Failed to handle UserExit event; Room: {0}, User: {1}", roomId, userId);
            }

        }
    }
}
