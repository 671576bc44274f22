/*
 * Preset: 200 retransmissions, 0.02 backoff, 200000 ms expiry, 1000-entry buffers, reliable errors
 * on.
 */
using Zaltara.Client.BitSwarm.Rdp.QoS;

namespace Zaltara.Client.BitSwarm.Rdp.Data;

internal class HighReliability : ConfigPreset
{
    public HighReliability() : base(200, 50, 0.02f, 200000, 1000, true)
    {
    }
}
