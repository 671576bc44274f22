namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// Names of the buddy variables the library itself reads: BV_ONLINE (BOOL) backs
    /// Buddy.IsOnline, BV_STATE (STRING) Buddy.State and BV_NICKNAME (STRING) Buddy.Nickname.
    /// </summary>
    public static class ReservedBuddyVariables
    {
        public static readonly string BV_ONLINE = "$online";
        public static readonly string BV_STATE = "$state";
        public static readonly string BV_NICKNAME = "$nickname";
    }
}
