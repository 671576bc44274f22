/*
 * Builds an administrator message by filling the inherited generic-message fields: type ADMIN_MSG,
 * the text, optional parameters, and the recipient target and send mode taken from recipientMode.
 */
namespace Zaltara.Client.Requests
{

    public sealed class AdminMessageRequest : GenericMessageRequest
    {

        public AdminMessageRequest(
            string message, MessageRecipientMode recipientMode,
            Zaltara.Client.Entities.Data.ISFSObject parameters = null)
        {

            // recipientMode is checked first, before any field is set, because its Target and Mode
            // are read below.
            if (recipientMode == null)
            {
                throw new System.ArgumentException("RecipientMode cannot be null!");
            }

            type = GenericMessageType.ADMIN_MSG;
            this.message = message;
            this.parameters = parameters;

            recipient = recipientMode.Target;
            sendMode = recipientMode.Mode;
        }
    }
}
