namespace Zaltara.Client
{
    /// <summary>
    /// HTTP tunnel settings (ConfigData.BlueBox).
    /// </summary>
    public class BlueBoxCfg
    {
        /// <summary>
        /// When true, a failed TCP connection is retried through the HTTP tunnel.
        /// </summary>
        public bool IsActive { get; set; }
        public bool UseHttps { get; set; }

        /// <summary>
        /// Milliseconds between two polls; values outside 50..5000 fall back to 300.
        /// </summary>
        public int PollingRate { get; set; } = 300;
        public bool Debug { get; set; }
    }
}
