using Zaltara.Client.Core;
using System;
using System.Threading;

namespace Zaltara.Client.Entities.Audio
{
    /// <summary>
    /// Represents an uncompressed audio frame. Thanks to its internal reference counting mechanism it's possible (if needed) to retain the frame
    /// for asynchronous processing: once processing is done the <see cref="Dispose"/> method must be called to release the object.
    /// Otherwise, if the instance is used synchronously in an event listener, then the instance is automatically released behind the scenes.
    /// </summary>
    public sealed class AudioFrame : IAudioFrame, IDisposable, IReleasableEventParam
    {
        private readonly long sequenceNumber;
        private readonly int length;
        /// <summary>
        /// Receives the buffer back exactly once, from the first Dispose.
        /// </summary>
        private readonly Action<short[]> release;
        private short[] buffer;

        internal AudioFrame(short[] buffer, int length, long sequenceNumber, Action<short[]> release)
        {
            this.buffer = buffer;
            this.length = length;
            this.sequenceNumber = sequenceNumber;
            this.release = release;
        }

        /// <summary>
        /// The frame's sequence number.
        /// </summary>
        public long SequenceNumber => sequenceNumber;

        /// <summary>
        /// The list of samples that represents the decoded frame.
        /// </summary>
        public ReadOnlySpan<short> Samples
        {
            get
            {
                // Read once into a local so a concurrent Dispose can't null it between the check
                // and the span.
                short[] buffer = this.buffer;
                if (buffer == null)
                {
                    throw new ObjectDisposedException(nameof(AudioFrame));
                }
                else
                {
                    // Only the first length samples are valid, and the array may be longer. A span
                    // obtained before Dispose still points into the array handed to release, so
                    // don't hold it past Dispose.
                    return new ReadOnlySpan<short>(buffer, 0, length);
                }
            }
        }

        /// <summary>
        /// Releases the frame's internal resources and makes the object unusable.
        /// </summary>
        public void Dispose()
        {
            // Exchange lets only one caller, even under races, see the non-null buffer and call
            // release. Later calls do nothing.
            short[] buffer = Interlocked.Exchange(ref this.buffer, null);
            if (buffer != null)
            {
                release(buffer);
            }
        }

        void IReleasableEventParam.Release()
        {
            // The dispatcher calls this when an event carrying the frame has no listener. Repeated
            // calls do nothing.
            Dispose();
        }
    }
}
