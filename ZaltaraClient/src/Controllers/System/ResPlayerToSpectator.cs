/*
 * Turns a player into a spectator after the server confirms the switch, by setting the user's
 * player id for that room to -1 and firing a player-to-spectator event. The room, the user and the
 * user's membership in that room must all be known locally. Each missing piece gets its own
 * warning and no event fires. A failed response becomes a player-to-spectator error event.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResPlayerToSpectator : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				// Parse response params
				ISFSObject sfso = resp.Content;

				int roomId = sfso.GetInt(PlayerToSpectatorRequest.KEY_ROOM_ID).Value;
				int userId = sfso.GetInt(PlayerToSpectatorRequest.KEY_USER_ID).Value;

				// Retrieve involved objects
				BaseUser user = (BaseUser)sollavo.BaseUserManager.GetUserById(userId);
				Room room = sollavo.BaseRoomManager.GetRoomById(roomId);

				// The checks nest so that the warning names the first missing piece, in the order
				// room, user, membership.
				if (room != null)
				{
					if (user != null)
					{
						// Make sure user is in room
						if (user.IsJoinedInRoom(room))
						{
							// Set new playerId = -1
							user.SetPlayerId(-1, room);

							// Fire event
							IDictionary<string, object> evtParams = new Dictionary<string, object>();
							evtParams[EventParam.Room] = room;
							evtParams[EventParam.User] = user;

							sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.PLAYER_TO_SPECTATOR, evtParams));
						}
						else
						{
							log.Warn("User: {0} not joined in Room: {1}, PlayerToSpectator failed", user, room);
						}
					}
					else
					{
						log.Warn("User not found, id: {0}, PlayerToSpectator failed", userId);
					}
				}
				else
				{
					log.Warn("Room not found, id: {0}, PlayerToSpectator failed", roomId);
				}
			}
			else
			{
				// Handle error
				DispatchError(sollavo, SOLLAVOEvent.PLAYER_TO_SPECTATOR_ERROR, resp);
			}
		}
	}
}
