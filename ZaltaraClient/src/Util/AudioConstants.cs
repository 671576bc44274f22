namespace Zaltara.Client.Util
{
    namespace Audio
    {
        /// <summary>
        /// Supported sample rates. For telephone quality speech, 16kHz should be sufficient while better speech quality can be achieved with 24kHz.
        /// </summary>
        public enum SampleRate : int
        {
            /// <summary>
            /// Each value is the rate in Hz, so a cast gives it directly: (int)SampleRate.kHz24 is
            /// 24000.
            /// </summary>
            kHz16 = 16000,
            kHz24 = 24000,
            kHz48 = 48000
        }

        public enum LevelMode : int
        {
            PEAK = 0,
            RMS = 1
        }

        public enum NoiseSuppressionLevel : int
        {
            /// <summary>
            /// OFF is -1, so the levels LOW to VERY_HIGH keep the numbers 0 to 3.
            /// </summary>
            OFF = -1,
            LOW = 0,
            MODERATE = 1,
            HIGH = 2,
            VERY_HIGH = 3
        }

        /// <summary>
        /// Supported playback types
        /// </summary>
        public enum GodotStreamPlayerType : int
        {
            NON_POSITIONAL = 0,
            POSITIONAL_2D = 1,
            POSITIONAL_3D = 2,
            AudioStreamPlayer = NON_POSITIONAL,
            AudioStreamPlayer2D = POSITIONAL_2D,
            AudioStreamPlayer3D = POSITIONAL_3D
        }
    }
}
