/*
 * A disposable audio frame carrying a sequence number and a read-only span of 16-bit samples.
 */
using System;

namespace Zaltara.Client.Entities.Audio
{
    public interface IAudioFrame : IDisposable
    {
        public long SequenceNumber { get; }

        public ReadOnlySpan<short> Samples { get; }
    }
}
