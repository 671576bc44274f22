using Zaltara.Client.BitSwarm.Rdp.Core;

namespace Zaltara.Client.BitSwarm.Rdp.QoS;

internal class ConfigPreset : TransportConfig
{
    /// <summary>
    /// mrcs sets both the packet buffer size and the unacknowledged buffer size.
    /// </summary>
    public ConfigPreset(int mra, int rbt, float bom, int pbet, int mrcs, bool disc)
    {
        maxRtxAttempts = mra;
        rtxBaseTimeout = rbt;
        backOffMultiplier = bom;
        packetBufferExpiryTime = pbet;
        packetBufferSize = unACKBufferSize = mrcs;
        triggerReliableErrors = disc;
        
        // An expiry of 0 means no fixed value, so computeRtxBufferTimeout derives one from the
        // other settings.
        if (packetBufferExpiryTime == 0)
        {
            computeRtxBufferTimeout(this);
        }
    }
}
