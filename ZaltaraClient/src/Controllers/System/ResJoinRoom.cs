using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Requests;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResJoinRoom : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			// Complete room join operation
			sollavo.IsJoining = false;

			if (IsSuccess(resp))
			{
				// Handle arguments
				ISFSObject sfso = resp.Content;

				// Handle managers
				BaseRoomManager roomMan = sollavo.BaseRoomManager;
				// The cast assumes the client was built with the global user manager; any other
				// manager type throws here.
				SOLLAVOGlobalUserManager userMan = (SOLLAVOGlobalUserManager)sollavo.BaseUserManager;

				// Retrieve Room data and create a SOLLAVORoom object
				// After that we set the missing references to the userMan and roomMan 
				// respectively and add it to the managers
				ISFSArray roomArr = sfso.GetSOLLAVOArray(JoinRoomRequest.KEY_ROOM);
				ISFSArray uDataArr = sfso.GetSOLLAVOArray(JoinRoomRequest.KEY_USER_LIST);

				BaseRoom room = SOLLAVORoom.FromSOLLAVOArray(roomArr);
				room.RoomManager = roomMan;

				// The room goes into its group only if that group is already tracked locally.
				roomMan.AddRoom(room, roomMan.ContainsGroup(room.GroupId));

				// If room contains users let's update the UserManager and the Room references
				for (int i = 0; i < uDataArr.Size(); i++)
				{
					// The userData returned in a joinRoom contains: Username, Userid, IsModerator&IsInGame + Variables if present
					ISFSArray uData = uDataArr.GetSOLLAVOArray(i);

					// Retrieve or create a User obj
					User user = userMan.GetOrCreateUser(uData, room);
					// GetOrCreateUser reuses users already known from other rooms, so one user is
					// shared across rooms.
					room.AddUser(user);
				}

				// The joined flag and LastJoinedRoom are set only after the user list is complete
				// and before the event fires.
				room.IsJoined = true;

				sollavo.LastJoinedRoom = room;

				// Event dispatch
				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.Room] = room;
				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.ROOM_JOIN, evtParams));
			}
			else
			{
				// Event dispatch
				DispatchError(sollavo, SOLLAVOEvent.ROOM_JOIN_ERROR, resp);
			}
		}
	}
}
