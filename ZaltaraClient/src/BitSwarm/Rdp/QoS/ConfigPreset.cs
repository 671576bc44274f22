/*
 * Fills a TransportConfig from six values. An expiry of 0 makes it call computeRtxBufferTimeout
 * instead of keeping 0.
 */
using Zaltara.Client.BitSwarm.Rdp.Core;

namespace Zaltara.Client.BitSwarm.Rdp.QoS;

internal class ConfigPreset : TransportConfig
{
    /// <summary>
    /// bufferSize sets both the packet buffer size and the unacknowledged buffer size.
    /// </summary>
    public ConfigPreset(int maxRtxAttempts, int rtxBaseTimeout, float backOffMultiplier, int packetBufferExpiryTime, int bufferSize, bool triggerReliableErrors)
    {
        this.maxRtxAttempts = maxRtxAttempts;
        this.rtxBaseTimeout = rtxBaseTimeout;
        this.backOffMultiplier = backOffMultiplier;
        this.packetBufferExpiryTime = packetBufferExpiryTime;
        // One size serves both the packet buffer and the unacknowledged buffer.
        packetBufferSize = unACKBufferSize = bufferSize;
        this.triggerReliableErrors = triggerReliableErrors;
        
        // Runs after every field is assigned, because the computation receives this fully set
        // object.
        if (packetBufferExpiryTime == 0)
        {
            computeRtxBufferTimeout(this);
        }
    }
}
