/*
 * Builds a moderator message whose recipient and send mode both come from one
 * MessageRecipientMode, so its Target has to match its Mode.
 */
namespace Zaltara.Client.Requests
{
    public sealed class ModeratorMessageRequest : GenericMessageRequest
    {
        public ModeratorMessageRequest(
            string message, MessageRecipientMode recipientMode,
            Zaltara.Client.Entities.Data.ISFSObject parameters = null)
        {
            // Checked first, because both Target and Mode are read from it below.
            if (recipientMode == null)
            {
                throw new System.ArgumentException("RecipientMode cannot be null!");
            }

            type = GenericMessageType.MODERATOR_MSG;
            this.message = message;
            this.parameters = parameters;

            recipient = recipientMode.Target;
            sendMode = recipientMode.Mode;
        }
    }
}
