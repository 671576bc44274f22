namespace Zaltara.Client.Util
{
    /// <summary>
    /// Produces extra debug output about incoming and outgoing packets
    /// </summary>
    public enum NetDebugLevel : int
    {
        /// <summary>
        /// The levels are cumulative: PROTOCOL includes all PACKET output.
        /// </summary>
        OFF,

        /// <summary>
        /// Include high-level packet analysis
        /// </summary>
        PACKET,


        /// <summary>
        /// Includes PACKET output + low-level protocol & RUDP messages (CONNECT & friends)
        /// </summary>
        PROTOCOL
    }
}
