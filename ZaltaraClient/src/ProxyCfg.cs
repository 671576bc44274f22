namespace Zaltara.Client
{
    /// <summary>
    /// Web proxy for the HTTP tunnel and the WebSocket (ConfigData.Proxy). It is used only when
    /// Host is set and Port is above 0.
    /// </summary>
    public class ProxyCfg
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool BypassLocal { get; set; } = true;
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
