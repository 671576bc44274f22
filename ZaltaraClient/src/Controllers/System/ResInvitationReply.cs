/*
 * Reports another user's answer to an invitation by dispatching an invitation-reply event with the
 * invitee, the reply and the inviter's custom parameters. On failure it dispatches an
 * invitation-reply error event instead.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Invitation;
using Zaltara.Client.Requests.Invitations;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResInvitationReply : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			if (IsSuccess(resp))
			{
				ISFSObject sfso = resp.Content;

				// Retrieve "invitee" info
				User invitee;

				// The invitee arrives either as a bare user id or as full serialized user data.
				// The id is resolved through the local user manager and is null if that user is
				// unknown. The serialized data is turned into a new user object.
				if (sfso.ContainsKey(InviteUsersRequest.KEY_USER_ID))
				{
					invitee = sollavo.BaseUserManager.GetUserById(sfso.GetInt(InviteUsersRequest.KEY_USER_ID).Value);
				}
				else
				{
					invitee = SOLLAVOUser.FromSOLLAVOArray(sfso.GetSOLLAVOArray(InviteUsersRequest.KEY_USER));
				}

				// Get reply ID
				int replyId = sfso.GetByte(InviteUsersRequest.KEY_REPLY_ID).Value;

				// Get inviter parameters
				ISFSObject iParams = sfso.GetSOLLAVOObject(InviteUsersRequest.KEY_PARAMS);

				// Build event params and dispatch event
				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.Invitee] = invitee;
				// The reply byte is converted directly to the InvitationReply value with the same
				// number.
				evtParams[EventParam.Reply] = (InvitationReply)replyId;

				// Add custom inviter params
				evtParams[EventParam.Data] = iParams;

				// Fire!
				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.INVITATION_REPLY, evtParams));
			}
			else
			{
				DispatchError(sollavo, SOLLAVOEvent.INVITATION_REPLY_ERROR, resp);
			}
		}
	}
}
