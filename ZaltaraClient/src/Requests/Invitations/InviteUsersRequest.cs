/*
 * Sends invitations to a list of users with a time limit for answering. Validate checks that there
 * are receivers and that the limit fits the short it is sent as. Execute turns the user list into
 * an array of ids, and adds the time and any params. The static keys serve both this payload and
 * the pushed invitation and reply.
 */
using System.Collections.Generic;
using System.Linq;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Invitations
{
    /// <summary>
    /// Invites users, who get the invitation pushed under this request's id. The push and the
    /// reply push to the inviter read the keys below.
    /// </summary>
    public sealed class InviteUsersRequest : BaseRequest
    {
        internal static readonly string KEY_USER = "u";
        internal static readonly string KEY_USER_ID = "ui";
        internal static readonly string KEY_INVITED_USERS = "iu";
        internal static readonly string KEY_TIME = "t";
        internal static readonly string KEY_PARAMS = "p";
        internal static readonly string KEY_INVITATION_ID = "ii";
        internal static readonly string KEY_REPLY_ID = "ri";

        private readonly IList<User> invitedUsers;
        private readonly int secondsForAnswer;
        private readonly ISFSObject parameters;

        public InviteUsersRequest(IList<User> invitedUsers, int secondsForAnswer, ISFSObject parameters = null) : base(BaseRequest.InviteUser)
        {
            this.invitedUsers = invitedUsers;
            this.secondsForAnswer = secondsForAnswer;
            this.parameters = parameters;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            // Both a null list and an empty list count as having no receiver.
            if (invitedUsers == null || invitedUsers.Count == 0)
            {
                errors.Add("No invitation(s) receiver");
            }

            // The time travels as a short.
            if (secondsForAnswer < 1 || secondsForAnswer > short.MaxValue)
            {
                // Example: 30 passes, while 0 and 40000 are rejected. The upper bound is 32767,
                // the largest value a short can hold.
                errors.Add("secondsForAnswer must be between 1 and " + short.MaxValue);
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("InviteUsers request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // Null entries are dropped before the ids are taken. A list holding only nulls passes
            // Validate and goes out as an empty id array.
            sfso.PutIntArray(KEY_INVITED_USERS, invitedUsers.Where(item => item != null).Select(item => item.Id).ToList());
            // Validate has bounded the value, so this cast keeps it unchanged.
            sfso.PutShort(KEY_TIME, (short)secondsForAnswer);

            if (parameters != null)
            {
                sfso.PutSOLLAVOObject(KEY_PARAMS, parameters);
            }
        }
    }
}
