/*
 * Handles the reply to turning a spectator into a player. On success it reads the room, the user
 * and the new player id. When both are known locally and the user is joined in that room, it
 * records the player id and raises SPECTATOR_TO_PLAYER. Each failed check logs a warning and
 * raises nothing, while an error reply is turned into SPECTATOR_TO_PLAYER_ERROR.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    internal class ResSpectatorToPlayer : BaseResponseHandler 
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            if (IsSuccess(resp))
            {
                ISFSObject par = resp.Content;
                int roomId = (int)par.GetInt(SpectatorToPlayerRequest.KEY_ROOM_ID);
                int userId = (int)par.GetInt(SpectatorToPlayerRequest.KEY_USER_ID);
                // The player id arrives as a short and is widened to int; the room and user ids
                // arrive as ints.
                int playerId = (int)par.GetShort(SpectatorToPlayerRequest.KEY_PLAYER_ID);

                BaseUser user = (BaseUser)sollavo.BaseUserManager.GetUserById(userId);
                Room? room = sollavo.BaseRoomManager.GetRoomById(roomId);


                // Check the results
                if (room != null)
                {
                    if (user != null)
                    {
                        // The membership check keeps a player id from being set for a room this
                        // user is not joined in.
                        if (user.IsJoinedInRoom(room))
                        {
                            // The room is passed with the id, so the player id is recorded against
                            // this specific room.
                            user.SetPlayerId(playerId, room);

                            IDictionary<string, object> evtParams = new Dictionary<string, object>();

                            evtParams[EventParam.Room] = room;
                            evtParams[EventParam.User] = user;
                            evtParams[EventParam.PlayerId] = playerId;

                            sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.SPECTATOR_TO_PLAYER, evtParams));
                        }
                        else
                        {
                            log.Warn("User: {0} not joined in Room: {1}, SpectatorToPlayer failed", user, room);
                        }

                    }
                    else
                    {
                        log.Warn("User not found, id: {0}, SpectatorToPlayer failed", userId);
                    }
                }
                else
                {
                    log.Warn("Room not found, id: {0}, SpectatorToPlayer failed", roomId);
                }
            }
            else
            {
                DispatchError(sollavo, SOLLAVOEvent.SPECTATOR_TO_PLAYER_ERROR, resp);
            }
        }
    }
}
