/*
 * Pre-allocates enough sample buffers for about 320 ms of frames and lends them out wrapped in
 * AudioFrame. Frames hand buffers back through a single cached enqueue delegate, so Rent never
 * allocates new buffers.
 */
using System;
using System.Collections.Concurrent;
using Zaltara.Client.Entities.Audio;

namespace Zaltara.Audio.Util
{
    internal class AudioFramePool
    {
        private const int TARGET_BACKLOG_MS = 320;

        private readonly int bufferSize;
        private readonly ConcurrentQueue<short[]> buffers = new ConcurrentQueue<short[]>();
        private readonly Action<short[]> returnBuffer;

        internal AudioFramePool(int frameDurationMs, int bufferSize)
        {
            this.bufferSize = bufferSize;

            // Ceiling division with a minimum of 1 ms: 20 ms frames give (320 + 19) / 20 = 16
            // buffers, and 0 ms gives 320.
            int bufferedFrames = (TARGET_BACKLOG_MS + Math.Max(frameDurationMs, 1) - 1) / Math.Max(frameDurationMs, 1);
            for (int i = 0; i < bufferedFrames; i++)
            {
                buffers.Enqueue(new short[bufferSize]);
            }

            returnBuffer = buffers.Enqueue; // cached delegate, no lambda on hot path
        }

        internal AudioFrame Rent(ReadOnlySpan<short> samples, long sequenceNumber)
        {
            // Returns null when the samples do not fit a buffer or every buffer is lent out.
            if (samples.Length > bufferSize || !buffers.TryDequeue(out var buffer))
                return null;

            samples.CopyTo(buffer);
            return new AudioFrame(buffer, samples.Length, sequenceNumber, returnBuffer);
        }
    }
}
