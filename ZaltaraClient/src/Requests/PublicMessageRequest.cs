/*
 * Builds a public message to the users of a room, with optional params.
 */
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Requests
{
    public sealed class PublicMessageRequest : GenericMessageRequest
    {
        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null)
        {
            type = GenericMessageType.PUBLIC_MSG;
            this.message = message;
            this.parameters = parameters;
            // Stored as given, null included; this constructor does not look up the last joined
            // room.
            recipient = targetRoom;
        }
    }
}
