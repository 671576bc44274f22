/*
 * Holds an invitation's users, answer window and parameters, all fixed at construction. The
 * shorter constructors default the window to 15 seconds and the parameters to null.
 */
using Zaltara.Client.Entities.Data;


namespace Zaltara.Client.Entities.Invitation
{
    public class SOLLAVOInvitation : BaseInvitation
    {
        #region Private vars

        /// <summary>
        /// Subclasses can assign these protected fields even though the public properties expose
        /// them read-only.
        /// </summary>
        protected int id;
        protected User inviter;
        protected User invitee;
        protected int secondsForAnswer;
        protected ISFSObject parameters;

        #endregion

        #region Constructor

        /// <summary>
        /// Id is not set here and stays 0 until it is assigned through the internal setter.
        /// </summary>
        internal SOLLAVOInvitation(User inviter, User invitee, int secondsForAnswer, ISFSObject parameters)
        {
            this.inviter = inviter;
            this.invitee = invitee;
            this.secondsForAnswer = secondsForAnswer;
            this.parameters = parameters;
        }

        /// <summary>
        /// Defaults to 15 seconds to answer and no parameters, so Params returns null.
        /// </summary>
        internal SOLLAVOInvitation(User inviter, User invitee) : this(inviter, invitee, 15, null)
        {
        }

        internal SOLLAVOInvitation(User inviter, User invitee, int secondsForAnswer) :
            this(inviter, invitee, secondsForAnswer, null)
        {
        }

        #endregion

        #region Public properties

        public override int Id
        {
            get { return id; }
            internal set{id = value;}
        }

        public override User Inviter
        {
            get { return inviter; }
        }

        public override User Invitee
        {
            get { return invitee; }
        }

        public override int SecondsForAnswer
        {
            get { return secondsForAnswer; }
        }

        public override ISFSObject Params
        {
            get { return parameters; }
        }

        #endregion
    }
}
