namespace Zaltara.Client.BitSwarm
{
	/// <summary>
	/// Connection mode. <seealso cref="ConnectionMode.SOCKET"/>, <seealso cref="ConnectionMode.HTTP"/>
	/// </summary>
	enum ConnectionMode
	{
		/// <summary>
		/// Values follow declaration order: SOCKET is 0, HTTP 1, WEBSOCKET 2.
		/// </summary>
		SOCKET,
		HTTP,
		WEBSOCKET
	}
}
