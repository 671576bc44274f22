using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Sends an object to the users of a room; it travels as the message's params.
    /// </summary>
    public sealed class ObjectMessageRequest : GenericMessageRequest
    {
        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public ObjectMessageRequest(ISFSObject obj, Room targetRoom = null)
        {
            type = GenericMessageType.OBJECT_MSG;
            parameters = obj;
            recipient = targetRoom;
        }
    }
}
