/*
 * Owns one native resampler handle; the constructor throws if native creation fails, so a new
 * instance always holds a non-null handle. Only the input rate can change later. IsEnabled is true
 * only when the input and output rates differ. Destroy releases the handle once and sets it to
 * null, so a second call does nothing.
 */
using System;

namespace Zaltara.Audio.Embedded
{
    internal class Resampler
    {
        private unsafe void* pResampler;

        private int sampleRateIn;
        private int sampleRateOut;

        internal unsafe Resampler(int sampleFormat, int numChannels, int sampleRateIn, int sampleRateOut)
        {
            this.sampleRateIn = sampleRateIn;
            this.sampleRateOut = sampleRateOut;

            this.pResampler = AudioProcessingWrapper.resamplerInit(sampleFormat, numChannels, sampleRateIn, sampleRateOut);

            if (pResampler == null) 
            {
                throw new InvalidOperationException("Failed to instantiate Resampler. Activate native debug for more details.");
            }
        }

        internal unsafe void Destroy() 
        {
            if (pResampler != null)
            {
                AudioProcessingWrapper.resamplerDestroy(pResampler);
                pResampler = null;
            }
        }

        /// <summary>
        /// With 48000 already set, UpdateSampleRateIn(48000) returns false without a native call.
        /// UpdateSampleRateIn(44100) stores 44100, pushes both rates and returns true, or throws on
        /// a nonzero status.
        /// </summary>
        internal unsafe bool UpdateSampleRateIn(int newSampleRate)
        {
            if (sampleRateIn == newSampleRate)
                return false;

            // The field is updated before the native call, so after a failure it already holds the
            // new rate.
            this.sampleRateIn = newSampleRate;

            int status = AudioProcessingWrapper.resamplerSetRates(pResampler, sampleRateIn, sampleRateOut);

            if (status != 0)
            {
                throw new InvalidOperationException($"Failed resetting sampler rates. In: {this.sampleRateIn}, Out: {this.sampleRateOut}, Err. code: {status}");
            }

            return true;
        }

        internal int SampleRateIn  => sampleRateIn;
        internal int SampleRateOut => sampleRateOut;

        internal bool IsEnabled => sampleRateIn != sampleRateOut;

        internal unsafe ulong InputFramesNeeded(ulong framesOut) => AudioProcessingWrapper.resamplerInputFramesNeeded(pResampler, framesOut);

        internal unsafe void ProcessFrames(void* pFramesIn, ulong frameCountIn, void* pFramesOut, ulong frameCountOut) => AudioProcessingWrapper.resamplerProcessFrames(pResampler, pFramesIn, frameCountIn, pFramesOut, frameCountOut);
    }
}
