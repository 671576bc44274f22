/*
 * Completes a login. On success it loads the room list and creates and registers the local user
 * from the returned id, name and privilege. It then stores the reconnection seconds, records an
 * optional cluster node id and fires a login event carrying the zone name, the user and the
 * optional parameters object. On failure it fires a login error event instead.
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
	internal class ResLogin : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				ISFSObject sfso = resp.Content;

				// Create room list
				sollavo.BaseRoomManager.UpdateRoomList(sfso.GetSOLLAVOArray(LoginRequest.KEY_ROOMLIST));

				// Create myself user object
				sollavo.MySelf = new SOLLAVOUser(sfso.GetInt(LoginRequest.KEY_ID).Value, sfso.GetString(LoginRequest.KEY_USER_NAME), true)
				{
					UserManager = sollavo.BaseUserManager,
					PrivilegeId = sfso.GetShort(LoginRequest.KEY_PRIVILEGE_ID).Value
				};

				// The local user is registered with the user manager before the login event fires,
				// so lookups by id during event handling find it.
				sollavo.BaseUserManager.AddUser(sollavo.MySelf);

				// Store reconnection seconds
				sollavo.SetReconnectionSeconds(sfso.GetShort(LoginRequest.KEY_RECONNECTION_SECONDS).Value);

				// Optional login return parameters
				ISFSObject loginParams = sfso.GetSOLLAVOObject(LoginRequest.KEY_PARAMS);

				// The parameters object and the node id inside it are both optional; NodeId
				// changes only when a value is present.
				if (loginParams != null)
				{
					string nodeId = loginParams.GetString(LoginRequest.KEY_CLUSTER_SID);

					if (nodeId != null)
					{
						sollavo.NodeId = nodeId;
					}
				}

				// Event dispatch
				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.ZoneName] = sfso.GetString(LoginRequest.KEY_ZONE_NAME);
				evtParams[EventParam.User] = sollavo.MySelf;
				evtParams[EventParam.Data] = sfso.GetSOLLAVOObject(LoginRequest.KEY_PARAMS);

				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.LOGIN, evtParams));
			}
			else
			{
				// Event dispatch
				DispatchError(sollavo, SOLLAVOEvent.LOGIN_ERROR, resp);
			}
		}
	}
}
