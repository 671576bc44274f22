/*
 * Builds a private message to one user; the recipient is stored as that user's int id, not as a
 * user object.
 */
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Requests
{
    public sealed class PrivateMessageRequest : GenericMessageRequest
    {
        public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters = null)
        {
            type = GenericMessageType.PRIVATE_MSG;
            this.message = message;
            this.parameters = parameters;
            recipient = recipientId;
        }
    }
}
