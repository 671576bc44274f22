/*
 * Parses the server's audio session settings, keyed by short codes, into typed fields for
 * encoding, chunking and delay compensation. Channel count and sample format are fixed at mono,
 * 16-bit.
 */
using Concentus.Enums;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Audio.Util
{
    internal class AudioSettings
    {
        public int ChunkSizeMillis, ChunksPerTransmission, OpusEncoderComplexity;
        public OpusApplication OpusApplicationType;
        public OpusSignal OpusSignalType;
        public int Bitrate;
        public int NumChannels { get; } = 1;
        public AudioFormat AudioFormat { get; } = AudioFormat.Format_s16;
        public DelayCompensationSettings DelaySettings;

        /// <summary>
        /// Threshold and pitch-shift values are copied as received, with no range checks.
        /// </summary>
        internal class DelayCompensationSettings
        {
            public int DelayUpperThreshold;
            public int DelayLowerThreshold;
            public int PitchShiftingValue;
        }

        /// <summary>
        /// Every key must be present. The two enum names go through Enum.Parse, which matches
        /// case-sensitively and throws ArgumentException for an unknown name.
        /// </summary>
        public static AudioSettings FromSOLLAVOObject(ISFSObject obj)
        {
            return new AudioSettings()
            {
                ChunkSizeMillis = (int) obj.GetInt("csm"),
                ChunksPerTransmission = (int) obj.GetInt("cpt"),
                OpusEncoderComplexity = (int) obj.GetInt("oec"),
                OpusApplicationType = (OpusApplication) System.Enum.Parse(typeof(OpusApplication), obj.GetString("oat")),
                OpusSignalType = (OpusSignal) System.Enum.Parse(typeof(OpusSignal), obj.GetString("ost")),
                Bitrate = (int) obj.GetInt("br"),
                DelaySettings = new DelayCompensationSettings()
                {
                    DelayUpperThreshold = (int) obj.GetInt("dut"),
                    DelayLowerThreshold = (int) obj.GetInt("dlt"),
                    PitchShiftingValue = (int) obj.GetInt("ps")
                }
            };
        }
    }
}
