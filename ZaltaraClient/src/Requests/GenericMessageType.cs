using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.Rdp.Core;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Numbered 0 to 5 in declaration order, from PUBLIC_MSG = 0 to BUDDY_MSG = 5.
    /// </summary>
    enum GenericMessageType : int
    {
        /// <summary>
        /// Broadcast message to a Room
        /// </summary>
        PUBLIC_MSG,

        /// <summary>
        /// Private message between any 2 users
        /// </summary>
        PRIVATE_MSG,

        MODERATOR_MSG,
        ADMIN_MSG,
        OBJECT_MSG,
        BUDDY_MSG
    }
}
