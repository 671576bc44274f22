using System.Net;
using System.Net.Sockets;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

/// <summary>
/// Wraps a network endpoint (ip:port) with channel information in order to send or receive data over it.
/// </summary>
internal class EndPoint
{
    /// <summary>
    /// Untyped. Callers must know which channel type they stored here.
    /// </summary>
    private readonly object channel;
    private readonly IPEndPoint address;

    public EndPoint(object channel, IPEndPoint address)
    {
        this.channel = channel;
        this.address = address;
    }

    /// <summary>
    /// The channel the endpoint will communicate through.
    /// </summary>
    public object Channel => channel;

    /// <summary>
    /// The actual remote address whereby other player can be contacted.
    /// </summary>
    public IPEndPoint Address => address;

    public override string ToString()
    {
        return address.ToString();
    }
}
