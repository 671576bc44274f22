namespace Zaltara.Client.Util
{
    /// <summary>
    /// This measurement unit is used when you ban someone from a Server.
    /// </summary>
    public enum TimeUnit : int
    {
        /// <summary>
        /// Only minutes and hours exist, so express days as hours: 2 days is 48 HOURS.
        /// </summary>
        MINUTES,
        HOURS
    }
}
