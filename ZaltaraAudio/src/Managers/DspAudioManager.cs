/*
 * Adds native audio processing (noise suppression, AGC, DSP and echo cancellation) on top of the
 * base manager, configured once in the constructor. ResetEchoState and Destroy forward to that
 * processor. CancelEcho runs captured audio through it in 10 ms frames.
 */
using Zaltara.Audio.Embedded;
using Zaltara.Client;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Util.Audio;

namespace Zaltara.Audio.Managers
{
    internal abstract class DspAudioManager : BaseAudioManager
    {
        internal readonly AudioProcessing audioProcessing;
        internal readonly int aecFrameCount;
        internal readonly int aecStep;

        private short[] tempAecBuffer;

        internal abstract int GetAecStreamDelay();

        internal DspAudioManager(ElneRen sollavo, ISFSObject audioSettings) : base(sollavo, audioSettings)
        {
            // A configured delay of -1 or below falls back to the subclass default. That virtual
            // call runs before the subclass constructor body.
            var aecStreamDelay = config.AecStreamDelayMs > -1 ? config.AecStreamDelayMs : GetAecStreamDelay();
            var isNoiseSuppressionSet = config.NoiseSuppressionLevel != NoiseSuppressionLevel.OFF;

            var apConfig = new APConfig(
                (int) config.SampleRate,
                settings.NumChannels,
                isNoiseSuppressionSet,
                isNoiseSuppressionSet ? (int) config.NoiseSuppressionLevel : 0,
                config.EnableDSP,
                config.EnableAGC,
                aecStreamDelay
            );

            audioProcessing = new AudioProcessing(apConfig);

            // Frames are 10 ms long: at 48000 Hz, aecFrameCount is 480, and with one channel
            // aecStep is 480 shorts.
            aecFrameCount = (int) config.SampleRate / 100;
            aecStep = aecFrameCount * settings.NumChannels;
        }

        protected override void ResetEchoState()
        {
            audioProcessing.ResetEchoState();
        }

        public override void Destroy()
        {
            base.Destroy();
            audioProcessing.Destroy();
        }

        /// <summary>
        /// size counts shorts, so 960 shorts at an aecStep of 480 means two ProcessCapture calls.
        /// The returned array is reused by later calls, so callers must finish with it before
        /// calling again.
        /// </summary>
        internal unsafe short[] CancelEcho(void* pInput, int size)
        {
            // Initialized lazily; reallocated only when the size changes
            if (tempAecBuffer == null || tempAecBuffer.Length != size)
                tempAecBuffer = new short[size];

            var bufPtr = (short*) pInput;

            fixed (short* p = tempAecBuffer)
            {
                for (var i = 0; i + aecStep <= size; i += aecStep)
                {
                    audioProcessing.ProcessCapture(bufPtr + i, p + i, aecFrameCount);
                }
            }

            return tempAecBuffer;
        }
    }
}
