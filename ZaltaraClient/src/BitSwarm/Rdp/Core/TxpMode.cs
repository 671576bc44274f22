namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    /// <summary>
    /// Reliability mode for each packet
    /// </summary>
    enum TxpMode
    {
        /// <summary>
        /// Raw UDP: neither ordering nor reliability is guaranteed. 
        /// </summary>
        RAW_UDP,

        /// <summary>
        /// Unreliable but ordered UDP: 
        /// packets don't support delivery acknowledgement and the same messages might get delivered more times. 
        /// Play smart if you use this
        /// </summary>
        UNRELIABLE_ORDERED,

        /// <summary>
        /// The reliable but slower UDP. 
        /// Each packet will be acknowledged and resent if not 
        /// acknowledged in expected time. Ordering is guaranteed. In short: TCP in UDP clothing.
        /// </summary>
        RELIABLE_ORDERED
    }
}
