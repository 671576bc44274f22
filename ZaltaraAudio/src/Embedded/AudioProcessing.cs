/*
 * Configuration record and managed handle for a native audio processor covering noise suppression,
 * echo cancellation and automatic gain. APConfig is passed by value to the native init, so its
 * fields are marshaled in declaration order, with each bool as one byte. AudioProcessing creates
 * the handle in its constructor and routes capture frames and played-back frames through it.
 * Destroy releases the handle and sets it to null, and later calls then pass that null handle on.
 */
using System.Runtime.InteropServices;

namespace Zaltara.Audio.Embedded
{
    internal struct APConfig
    {
        internal readonly int sampleRate;
        internal readonly int numChannels;

        // Noise Suppression
        [MarshalAs(UnmanagedType.I1)]
        internal readonly bool enableNoiseSuppression;
        internal readonly int noiseSuppressionLevel; // Low=0, Moderate=1, High=2, VeryHigh=3

        internal readonly int streamDelayMs;

        // Echo Cancellation (Always enabled in AEC2, might as well giving the option to enable/disable)
        [MarshalAs(UnmanagedType.I1)]
        internal readonly bool enableAEC;

        // Automatic Gain Control 2
        [MarshalAs(UnmanagedType.I1)]
        internal readonly bool enableAutoGain;

        public APConfig(
            int sampleRate,
            int numChannels, 
            bool enableNoiseSuppression = true, 
            int noiseSuppressionLevel = 1, 
            bool enableAEC = true, 
            bool enableAutoGain = true, 
            int streamDelayMs = 40)
        {
            this.sampleRate = sampleRate;
            this.numChannels = numChannels;

            this.enableNoiseSuppression = enableNoiseSuppression;
            this.noiseSuppressionLevel = noiseSuppressionLevel;

            this.enableAEC = enableAEC;
            this.enableAutoGain = enableAutoGain;
            this.streamDelayMs = streamDelayMs;
        }
    }

    internal class AudioProcessing
    {
        private unsafe void* aecHandle;

        public unsafe AudioProcessing(APConfig apConfig)
        {
            aecHandle = AudioProcessingWrapper.aecInit(apConfig);
        }

        internal unsafe void* NativePtr()
        {
            return aecHandle;
        }

        internal unsafe void Destroy()
        {
            AudioProcessingWrapper.aecDestroy(aecHandle);
            aecHandle = null;
        }

        internal unsafe void ProcessCapture(void* src, void* dest, int numFrames)
        {
            AudioProcessingWrapper.aecProcessCapture(aecHandle, src, dest, numFrames);
        }

        /// <summary>
        /// Feeds played-back audio to the processor as the echo reference. The same buffer is given
        /// as both input and output of the render step.
        /// </summary>
        internal unsafe void ProcessEchoPlayback(void* src, int numFrames)
        {
            AudioProcessingWrapper.aecProcessRender(aecHandle, src, src, numFrames);
        }

        /// <summary>
        /// Resets the processor's echo state through the same handle.
        /// </summary>
        internal unsafe void ResetEchoState()
        {
            AudioProcessingWrapper.resetAecState(aecHandle);
        }
    }
}
