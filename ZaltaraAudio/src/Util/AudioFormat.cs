namespace Zaltara.Audio.Util
{
    /// <summary>
    /// Sample formats passed to native playback as integers: unsigned 8-bit, signed 16/24/32-bit,
    /// and 32-bit float.
    /// </summary>
    internal enum AudioFormat
    {
        Format_u8 = 1,
        Format_s16 = 2,
        Format_s24 = 3,
        Format_s32 = 4,
        Format_f32 = 5
    }
}
