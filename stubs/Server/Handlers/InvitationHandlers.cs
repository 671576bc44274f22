// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Invitation;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Invitations;

namespace Zaltara.Server
{
    /// <summary>
    /// Invitations: pushed to the invitees, their replies pushed to the inviter; an invitee who
    /// has not answered in time is reported to the inviter as expired.
    /// </summary>
    public sealed partial class GameServer
    {
        private void RegisterInvitationHandlers()
        {
            On(0, BaseRequest.InviteUser, OnInviteUsers);
            On(0, BaseRequest.InvitationReply, OnInvitationReply);
        }

        private void OnInviteUsers(Session s, Frame f)
        {
            PendingInvitation inv = new PendingInvitation
            {
                Id = Zone.NextInvitationId(),
                Inviter = s.User,
                Expires = DateTime.UtcNow.AddSeconds(f.Params.GetShort(InviteUsersRequest.KEY_TIME) ?? 30)
            };
            ISFSObject invitationParams = f.Params.GetSOLLAVOObject(InviteUsersRequest.KEY_PARAMS);

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(InviteUsersRequest.KEY_USER, UserArray(s.User, null));
            o.PutShort(InviteUsersRequest.KEY_TIME, f.Params.GetShort(InviteUsersRequest.KEY_TIME) ?? 30);
            o.PutInt(InviteUsersRequest.KEY_INVITATION_ID, inv.Id);

            if (invitationParams != null)
                o.PutSOLLAVOObject(InviteUsersRequest.KEY_PARAMS, invitationParams);

            foreach (int id in f.Params.GetIntArray(InviteUsersRequest.KEY_INVITED_USERS))
            {
                ZoneUser invitee = Zone.UserById(id);

                if (invitee != null && invitee != s.User && inv.Invitees.Add(id))
                    invitee.Send(0, BaseRequest.InviteUser, o);
            }

            if (inv.Invitees.Count > 0)
                Zone.Invitations[inv.Id] = inv;
        }

        private void OnInvitationReply(Session s, Frame f)
        {
            int id = f.Params.GetInt(InvitationReplyRequest.KEY_INVITATION_ID) ?? -1;

            if (!Zone.Invitations.TryGetValue(id, out PendingInvitation inv) || !inv.Invitees.Remove(s.User.Id))
            {
                Reply(s, f, BaseRequest.InvitationReply, Error(SOLLAVOErrorCode.INVITATION_NOT_FOUND, id.ToString()));
                return;
            }

            if (inv.Invitees.Count == 0)
                Zone.Invitations.Remove(id);

            SendInvitationReply(inv, s.User, f.Params.GetByte(InvitationReplyRequest.KEY_REPLY_ID).Value, f.Params.GetSOLLAVOObject(InvitationReplyRequest.KEY_PARAMS));
        }

        private void SendInvitationReply(PendingInvitation inv, ZoneUser invitee, byte reply, ISFSObject replyParams)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(InviteUsersRequest.KEY_USER, UserArray(invitee, null));
            o.PutByte(InviteUsersRequest.KEY_REPLY_ID, reply);

            if (replyParams != null)
                o.PutSOLLAVOObject(InviteUsersRequest.KEY_PARAMS, replyParams);

            inv.Inviter.Send(0, BaseRequest.InvitationReply, o);
        }

        /// <summary>Called by the timer: invitations past their time report the silent invitees as expired.</summary>
        private void ExpireInvitations()
        {
            foreach (PendingInvitation inv in Zone.Invitations.Values.Where(i => i.Expires < DateTime.UtcNow).ToList())
            {
                Zone.Invitations.Remove(inv.Id);

                foreach (ZoneUser invitee in inv.Invitees.Select(Zone.UserById).Where(u => u != null))
                    SendInvitationReply(inv, invitee, (byte)InvitationReply.EXPIRED, null);
            }
        }
    }
}
