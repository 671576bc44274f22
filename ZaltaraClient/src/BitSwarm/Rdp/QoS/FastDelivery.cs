/*
 * Preset: 3 retransmissions, backoff multiplier 0, computed expiry, 300-entry buffers, reliable
 * errors off.
 */
namespace Zaltara.Client.BitSwarm.Rdp.QoS;

internal class FastDelivery : ConfigPreset
{
    public FastDelivery() : base(3, 50, 0, 0, 300, false)
    {
    }
}
