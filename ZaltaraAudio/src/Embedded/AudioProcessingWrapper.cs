/*
 * P/Invoke declarations into the engine library for the audio processor and a frame resampler.
 * Each init call returns an opaque handle that must be passed back to the matching process, reset,
 * set-rates and destroy calls. The AudioProcessing and Resampler classes hold these handles and
 * forward to these entry points.
 */
using System.Runtime.InteropServices;

namespace Zaltara.Audio.Embedded
{
    internal static class AudioProcessingWrapper
    {
        [DllImport("AudioEngine", EntryPoint = "AecInit")]
        internal static extern unsafe void* aecInit(APConfig cfg);

        [DllImport("AudioEngine", EntryPoint = "AecDestroy")]
        internal static extern unsafe void aecDestroy(void* handle);

        [DllImport("AudioEngine", EntryPoint = "aec_process_capture_i16")]
        internal static extern unsafe void aecProcessCapture(void* aecHandle, void* src, void* dest, int numFrames);

        [DllImport("AudioEngine", EntryPoint = "aec_process_render_i16")]
        internal static extern unsafe void aecProcessRender(void* aecHandle, void* src, void* dest, int numFrames);

        [DllImport("AudioEngine", EntryPoint = "captureAEC_FrameCount")]
        internal static extern int captureFrameCount();

        [DllImport("AudioEngine", EntryPoint = "aec_reset")]
        internal static extern unsafe void resetAecState(void* aecHandle);


        // RESAMPLER
        [DllImport("AudioEngine", EntryPoint = "NewResampler")]
        internal static extern unsafe void* resamplerInit(int sampleFormat, int numChannels, int sampleRateIn, int sampleRateOut);

        [DllImport("AudioEngine", EntryPoint = "ResamplerDestroy")]
        internal static extern unsafe void* resamplerDestroy(void* pResampler);

        [DllImport("AudioEngine", EntryPoint = "ResamplerProcessFrames")]
        internal static extern unsafe void resamplerProcessFrames(void* pResampler, void* pFramesIn, ulong frameCountIn, void* pFramesOut, ulong frameCountOut);


        /// <summary>
        /// Returns 0 on success; any other value is an error code.
        /// </summary>
        [DllImport("AudioEngine", EntryPoint = "ResamplerSetRates")]
        internal static extern unsafe int resamplerSetRates(void* pResampler, int sampleRateIn, int sampleRateOut);

        /// <summary>
        /// Reports how many input frames are needed to produce the requested number of output
        /// frames.
        /// </summary>
        [DllImport("AudioEngine", EntryPoint = "ResamplerInputFramesNeeded")]
        internal static extern unsafe ulong resamplerInputFramesNeeded(void* pResampler, ulong framesOut);
    }
}
