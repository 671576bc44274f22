/*
 * Generic message request aimed at a single buddy, carrying the text and an optional parameter
 * object.
 */
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Requests.Buddylist
{
    public sealed class BuddyMessageRequest : GenericMessageRequest
    {
        public BuddyMessageRequest(string message, Buddy targetBuddy, ISFSObject parameters = null) : base()
        {
            type = GenericMessageType.BUDDY_MSG;
            this.message = message;
            // A null buddy gives a recipient of -1 instead of throwing here.
            recipient = (targetBuddy != null) ? targetBuddy.Id : -1;
            this.parameters = parameters;
        }
    }
}
