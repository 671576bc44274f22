/*
 * Defines the disconnection reason strings and maps a numeric reason id to one of them.
 */
namespace Zaltara.Client.Util
{
    public static class ClientDisconnectionReason
	{
        internal static readonly string CONNECT_FAILURE = "Connection failure" ;
        public static readonly string IDLE = "Idle";
		public static readonly string KICKED = "Kicked";
		public static readonly string BANNED = "Banned";
		public static readonly string MANUAL = "Manual";
		public static readonly string RECONNECTION_FAILURE = "Reconnection failure" ;
        public static readonly string UNSTABLE_UDP_CONNECTION = "Unstable UDP Connection";
        public static readonly string UDP_TIMEOUT = "UDP Connection timed out";
        public static readonly string UNKNOWN = "Unknown";

		/// <summary>
		/// The array order fixes the ids that GetReason accepts: 0 is IDLE, 1 is KICKED, 2 is
		/// BANNED and 3 is UNKNOWN.
		/// </summary>
		private static readonly string[] reasons = new string[]
		{
			IDLE,
			KICKED,
			BANNED,
			UNKNOWN
		};

		public static string GetReason(int reasonId)
		{
			// The id indexes the array directly, so a negative id or one above 3 throws
			// IndexOutOfRangeException.
			return reasons[reasonId];
		}
	}
}
