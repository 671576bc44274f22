using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Invitation
{
    /// <summary>
    /// Reply used to answer to users' invitations
    /// </summary>
    public enum InvitationReply : int
    {
        /// <summary>
        /// Accepts the invitation
        /// </summary>
        ACCEPT,

        /// <summary>
        /// Refuses the invitation
        /// </summary>
        REFUSE,

        /// <summary>
        /// EXPIRED is 2, after ACCEPT = 0 and REFUSE = 1.
        /// </summary>
        EXPIRED
    };

    /// <summary>
    /// The Invitation interface represents an Invitation to join a certain Room.
    /// </summary>
    public interface Invitation
    {
        /// <summary>
        /// Returns the id of this invitation
        /// </summary>
		int Id
        {
            get;
        }

        /// <summary>
        /// Returns the user that invited the current user
        /// </summary>
        User Inviter
        {
            get;
        }

        /// <summary>
        /// Returns the invited user, who is also the receiver of the invitation
        /// </summary>
        User Invitee
        {
            get;
        }

        /// <summary>
        /// Defines how many seconds the invitee has to answer this invitation
        /// </summary>
        int SecondsForAnswer
        {
            // This is in whole seconds, so convert it before comparing it with millisecond timers.
            get;
        }

        /// <summary>
        /// Returns an expecting customized parameter collection that was added by the inviter + the inviter himselves
        /// </summary>
        ISFSObject Params
        {
            get;
        }


    }
}
