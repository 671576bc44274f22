using Zaltara.Client.Util.Audio;

namespace Zaltara.Client
{
    /// <summary>
    /// Voice settings (ConfigData.Audio), read by ElneRen and the audio add-on.
    /// </summary>
    public class AudioCfg
    {
        public bool UseEmbeddedAudioLib { get; set; } = true;
        public bool ForceHybridAudioManager { get; set; }
        public SampleRate SampleRate { get; set; } = SampleRate.kHz48;

        /// <summary>
        /// Echo cancellation on the captured audio.
        /// </summary>
        public bool EnableDSP { get; set; } = true;
        public bool EnableAGC { get; set; }
        public NoiseSuppressionLevel NoiseSuppressionLevel { get; set; } = NoiseSuppressionLevel.MODERATE;

        /// <summary>
        /// -1 uses the platform's default echo delay.
        /// </summary>
        public int AecStreamDelayMs { get; set; } = -1;
        public bool EnableNativeDebug { get; set; }

        /// <summary>
        /// Conceals missing incoming packets instead of playing silence.
        /// </summary>
        public bool UseOpusInterpolation { get; set; } = true;
        public bool ExposeOutgoingFrames { get; set; }
        public bool ExposeAudioAsset { get; set; }
        public bool MonitorInLevel { get; set; }
        public bool MonitorOutLevel { get; set; }

        /// <summary>
        /// Defaults to the enum's first member.
        /// </summary>
        public LevelMode MonitoringMode { get; set; }
        public GodotStreamPlayerType GodotStreamPlayerType { get; set; }
    }
}
