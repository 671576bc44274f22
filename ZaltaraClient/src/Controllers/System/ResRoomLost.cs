/*
 * Removes a room the server reports as lost from the local room manager and fires a room-remove
 * event; a room id the client does not know is ignored silently. If the room was still flagged as
 * joined, the flag is cleared. The last-joined room reference is then reset when it pointed to
 * this room or when no joined rooms remain.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResRoomLost : BaseResponseHandler
	{
		private static readonly string KEY_ROOM_ID = "r";

		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			// Get room
			int roomId = resp.Content.GetInt(KEY_ROOM_ID).Value;
			BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);

			if (room != null)
			{
				// Remove room
				sollavo.BaseRoomManager.RemoveRoom(room);

				// Make sure the room is not flagged as joined
				if (room.IsJoined)
				{
					log.Warn("Room {0} was still flagged as joined when it was removed", room.Name);
					room.IsJoined = false;

					// The joined-room count is taken after this room's flag was cleared, so it
					// reflects only the rooms still joined.
					if (room.Equals(sollavo.LastJoinedRoom) || sollavo.GetJoinedRooms().Count == 0)
					{
						sollavo.LastJoinedRoom = null;
					}
				}

				// Event dispatch
				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.Room] = room;

				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_REMOVE, evtParams));
			}
		}
	}
}
