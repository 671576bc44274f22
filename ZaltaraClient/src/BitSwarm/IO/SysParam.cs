namespace Zaltara.Client.BitSwarm.IO
{
	/** different and local implementation from the api SysParam vars*/
	internal static class SysParam
	{
		/// <summary>
		/// These strings are the keys themselves, so changing one breaks matching with code that
		/// uses the old text.
		/// </summary>
		public static readonly string IsReconnection = "isReconnection";
		public static readonly string RdpCfg = "rdpCfg";
		public static readonly string MaxUdpIdleSecs = "maxUdpIdleSecs";
		public static readonly string UdpKeepAlive = "udpKeepAlive";
		public static readonly string SessionToken = "sessionToken";
		
		
	}
}
