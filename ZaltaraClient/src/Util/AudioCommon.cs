/*
 * Shared audio enums for sample rates, level measurement modes and player positioning kinds.
 */
namespace Zaltara.Client.Util;


public enum AudioSampleRate : int
{
    /// <summary>
    /// Each value is the rate in hertz, so casting to int gives samples per second.
    /// </summary>
    kHz16 = 16000,
    kHz24 = 24000,
    kHz48 = 48000
};

public enum AudioLevelMode : int
{
    PEAK = 0, RMS = 1
};

public enum GodotAudioStreamPlayerType : int
{
    NON_POSITIONAL = 0, POSITIONAL_2D = 1, POSITIONAL_3D = 2
};
