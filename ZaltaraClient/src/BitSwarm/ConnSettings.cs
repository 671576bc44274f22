/*
 * Mutable limits and reconnection timing read by BitSwarmClient; a ReconnectionSeconds of zero
 * turns retries off.
 */
namespace Zaltara.Client.BitSwarm;

internal class ConnSettings
{
    public int ReconnectionSeconds;
    public int CompressionThreshold = 2000000;
    public int MaxMessageSize       = 10000;

    public int ReconnectionDelayMillis = 1000;
}
