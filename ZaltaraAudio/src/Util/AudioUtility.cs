/*
 * Measures signal level in decibels relative to full scale and converts float samples to 16-bit
 * shorts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaltara.Client.Util.Audio;

namespace Zaltara.Audio.Util
{
    internal class AudioUtility
    {
        public static (double, double) MeasureLevel<T>(IList<T> samples, bool isMono, LevelMode mode)
        {
            if (isMono)
            {
                var levels = MeasureMonoLevel(samples, mode);
                return (levels, levels);
            }

            // Stereo input is taken as interleaved pairs: even indices are left, odd indices are
            // right.
            var left = MeasureMonoLevel(samples.Where((t, i) => i % 2 == 0).ToArray(), mode);
            var right = MeasureMonoLevel(samples.Where((t, i) => i % 2 == 1).ToArray(), mode);

            return (left, right);
        }

        public static double MeasureMonoLevel<T>(IList<T> samples, LevelMode mode)
        {
            double sumOfSquares = 0;
            double absPeak = 0;
            foreach (T t in samples)
            {
                var value = Convert.ToDouble(t);

                // Shorts are scaled to roughly -1..1; any other type is used as-is, so float
                // samples are expected to already be in that range.
                if (typeof(T) == typeof(short))
                    value /= 32767;

                sumOfSquares += value * value;
                if (Math.Abs(value) > absPeak)
                    absPeak = Math.Abs(value);
            }

            // An empty list gives 0/0 = NaN, and silence gives Log10(0) = negative infinity; a
            // peak of 0.5 in PEAK mode gives about -6.02 dB.
            var level = Math.Sqrt(sumOfSquares / samples.Count);

            return 20 * Math.Log10(mode == LevelMode.PEAK ? absPeak : level);
        }

        public static short Float2Short(float value)
        {
            if (value >= 1.0f) return short.MaxValue;
            if (value <= -1.0f) return short.MinValue;
            // Scales by 32768 and rounds down, so 0.5 becomes 16384 and -0.25 becomes -8192;
            // values at or beyond ±1 clamp to the short limits.
            return (short) Math.Floor(value * 32768);
        }
    }
}
