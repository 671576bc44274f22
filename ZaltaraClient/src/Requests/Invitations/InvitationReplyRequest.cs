/*
 * Sends the invitee's answer to an invitation. The constructor stores the invitation, the reply
 * value and optional params. Validate requires only the invitation, and Execute sends its id, the
 * reply as a byte and the params when present.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Invitation;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Invitations
{
    /// <summary>
    /// The invitee's answer to an invitation; the server pushes it on to the inviter.
    /// </summary>
    public sealed class InvitationReplyRequest : BaseRequest
    {
        internal static readonly string KEY_INVITATION_ID = "ii";
        internal static readonly string KEY_REPLY_ID = "ri";
        internal static readonly string KEY_PARAMS = "p";

        private readonly Invitation invitation;
        private readonly InvitationReply reply;
        private readonly ISFSObject parameters;

        public InvitationReplyRequest(Invitation invitation, InvitationReply reply, ISFSObject parameters = null) : base(BaseRequest.InvitationReply)
        {
            this.invitation = invitation;
            this.reply = reply;
            this.parameters = parameters;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Only the invitation is checked; the reply value and the params are not validated.
            if (invitation == null)
            {
                throw new SOLLAVOValidationException("InvitationReply request error", new List<string> { "Missing invitation object" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // invitation is dereferenced here, so Execute depends on Validate having rejected a
            // null invitation.
            sfso.PutInt(KEY_INVITATION_ID, invitation.Id);
            // The byte is the enum's value, which the inviter's handler casts back.
            sfso.PutByte(KEY_REPLY_ID, (byte)reply);

            // Without params the key is left out of the payload entirely rather than sent empty.
            if (parameters != null)
            {
                sfso.PutSOLLAVOObject(KEY_PARAMS, parameters);
            }
        }
    }
}
