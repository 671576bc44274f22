/*
 * Preset: 5 retransmissions, 0.4 backoff, computed expiry, 300-entry buffers, reliable errors off.
 */
namespace Zaltara.Client.BitSwarm.Rdp.QoS;

internal class BestEffort : ConfigPreset
{
    public BestEffort() : base(5, 50, 0.4f, 0, 300, false)
    {
    }
}
