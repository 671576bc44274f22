namespace Zaltara.Client.BitSwarm
{
    /// <summary>
    /// Network Transfer model
    /// </summary>
    public enum TransportType
    {
        /// <summary>
        /// TCP is declared first, making it the default value (0).
        /// </summary>
        TCP,
        UDP,
        UDP_RELIABLE,
        UDP_UNRELIABLE
    }
}
