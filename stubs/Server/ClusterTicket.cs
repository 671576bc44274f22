// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>What a cluster access token was issued for (see ClusterHandlers).</summary>
    internal sealed class ClusterTicket
    {
        public string UserName;
        /// <summary>The address the client was sent to: the game server host and the lobby's TCP port.</summary>
        public string Host;
        public int Port;
        /// <summary>The matching room, or the name in the settings of the room to create.</summary>
        public string RoomName;
        /// <summary>The room settings of the request (the keys of CreateRoomRequest).</summary>
        public ISFSObject RoomSettings;
    }
}
