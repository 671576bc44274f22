/*
 * Turns an incoming invitation into an invitation object addressed to the local user and
 * dispatches it in an invitation event. No success check is made, so every response routed here is
 * treated as a new invitation.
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
	internal class ResInviteUsers : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			ISFSObject sfso = resp.Content;

			// Retrieve "inviter" info
			User inviter;

			// The inviter arrives either as an id resolved locally, which gives null for an
			// unknown user, or as full serialized user data.
			if (sfso.ContainsKey(InviteUsersRequest.KEY_USER_ID))
			{
				inviter = sollavo.BaseUserManager.GetUserById(sfso.GetInt(InviteUsersRequest.KEY_USER_ID).Value);
			}
			else
			{
				inviter = SOLLAVOUser.FromSOLLAVOArray(sfso.GetSOLLAVOArray(InviteUsersRequest.KEY_USER));
			}

			// Get expiry time
			int expiryTime = sfso.GetShort(InviteUsersRequest.KEY_TIME).Value;

			// Get invitation ID
			int invitationId = sfso.GetInt(InviteUsersRequest.KEY_INVITATION_ID).Value;

			// Get inviter parameters
			ISFSObject iParams = sfso.GetSOLLAVOObject(InviteUsersRequest.KEY_PARAMS);

			// The expiry time was read as a short, so it is at most 32767. The invitation id is
			// assigned after construction through the BaseInvitation cast.
			Invitation invite = new SOLLAVOInvitation(inviter, sollavo.MySelf, expiryTime, iParams);
			((BaseInvitation)invite).Id = invitationId;

			// Event dispatch
			IDictionary<string, object> evtParams = new Dictionary<string, object>();
			evtParams[EventParam.Invitation] = invite;

			sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.INVITATION, evtParams));
		}
	}
}
