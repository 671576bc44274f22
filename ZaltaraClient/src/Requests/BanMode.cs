namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Represents the way a user should be banned.
    /// </summary>
    public enum BanMode : int
    {
        /// <summary>
        /// BY_ADDRESS is 0 and BY_NAME is 1.
        /// </summary>
        BY_ADDRESS,
        BY_NAME
    }
}
