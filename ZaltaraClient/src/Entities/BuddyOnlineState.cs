/*
 * Holds the integer codes for a buddy's online state: online, offline, or having left the server.
 */
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Entities
{
    internal static class BuddyOnlineState
    {
        public static readonly int ONLINE = 0;
        public static readonly int OFFLINE = 1;
        public static readonly int LEFT_THE_SERVER = 2;
    }
}
