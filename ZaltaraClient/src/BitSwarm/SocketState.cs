namespace Zaltara.Client.BitSwarm
{
	/// <summary>
	/// The state of socket when opening
	/// </summary>
	enum SocketState
	{
		/// <summary>
		/// Disconnected is declared first, so it is the default value (0).
		/// </summary>
		Disconnected,
		Connecting,
		Connected
	}
}
