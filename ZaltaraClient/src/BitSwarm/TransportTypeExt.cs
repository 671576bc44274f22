/*
 * Maps between the public TransportType and the internal TxpMode in both directions. The three UDP
 * types map one-to-one, and any other value throws ArgumentException.
 */
using Zaltara.Client.BitSwarm.Rdp.Core;

namespace Zaltara.Client.BitSwarm;

internal static class TransportTypeExt
{
    public static TxpMode ToRdpMode(this TransportType txType)
    {
        return txType switch
        {
            TransportType.UDP => TxpMode.RAW_UDP,
            TransportType.UDP_UNRELIABLE => TxpMode.UNRELIABLE_ORDERED,
            TransportType.UDP_RELIABLE => TxpMode.RELIABLE_ORDERED,
            _ => throw new ArgumentException("Unsupported transport: " + txType)
        };
    }

    /// <summary>
    /// Not an extension method, so it is called as TransportTypeExt.FromRdpMode(mode).
    /// </summary>
    public static TransportType FromRdpMode(TxpMode mode)
    {
        return mode switch
        {
            TxpMode.RAW_UDP => TransportType.UDP,
            TxpMode.UNRELIABLE_ORDERED => TransportType.UDP_UNRELIABLE,
            TxpMode.RELIABLE_ORDERED => TransportType.UDP_RELIABLE,
            _ => throw new ArgumentException("Unsupported mode: " + mode)
        };
    }

    public static bool IsUDP(this TransportType txType)
    {
        // True only for the three UDP types that the mappings above handle.
        return txType is TransportType.UDP or TransportType.UDP_RELIABLE or TransportType.UDP_UNRELIABLE;
    }
}
