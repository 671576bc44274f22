/*
 * Preset: 20 retransmissions, 0.2 backoff, computed expiry, 300-entry buffers, reliable errors on.
 */
namespace Zaltara.Client.BitSwarm.Rdp.QoS;

internal class Resilient : ConfigPreset
{
    public Resilient() : base(20, 50, 0.2f, 0, 300, true)
    {
    }
}
