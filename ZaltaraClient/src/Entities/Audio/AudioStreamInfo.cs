using System;
using System.Threading;

namespace Zaltara.Client.Entities.Audio
{
    /// <summary>
    /// Defines information about a remote audio stream that can help in processing the encoded audio frames.
    /// </summary>
    public class AudioStreamInfo : IAudioStreamInfo
    {
        private readonly Room room;
        private readonly User user;
        private readonly int sampleRate;
        private readonly int channels;
        private readonly int frameDurationMs;
        /// <summary>
        /// volatile, so IsMuted reads see the latest write from another thread without a lock.
        /// </summary>
        private volatile bool isMuted;

        // Voice data and VoIP statistics
        private int delay = 0;
        /// <summary>
        /// Both levels stay at negative infinity until SetLevels or a Level, LeftLevel or
        /// RightLevel write.
        /// </summary>
        private double leftLevel = double.NegativeInfinity;
        private double rightLevel = double.NegativeInfinity;
        private int cycles = 0;
        private long totalMs = 0;
        /// <summary>
        /// Set when the object is built, as UTC Unix milliseconds.
        /// </summary>
        private long lastMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        private long totalBytes = 0;
        /// <summary>
        /// Changed only through Interlocked, so increments from several threads are not lost. The
        /// other counters are plain fields.
        /// </summary>
        private long droppedFrames = 0;
        

        /// <summary>
        /// Room and user are not checked for null. Id reads user.Id, so a null user makes Id throw.
        /// </summary>
        internal AudioStreamInfo(Room room, User user, int sampleRate, int channels, int frameDurationMs, bool isMuted)
        {
            this.room = room;
            this.user = user;
            this.sampleRate = sampleRate;
            this.channels = channels;
            this.frameDurationMs = frameDurationMs;
            this.isMuted = isMuted;
        }

        /// <summary>
        /// The AudioStream id, which is the same as the associated user id and is unique within the Room .
        /// </summary>
        public int Id => user.Id;

        /// <summary>
        /// The Room object representing the Room where the AudioStream is playing.
        /// </summary>
        public Room Room => room;

        /// <summary>
        /// The User object representing the peer sending the stream.
        /// </summary>
        public User User => user;

        /// <summary>
        /// The audio sample rate of this AudioStream  used to convert analog signals to digital.
        /// </summary>
        public int SampleRate => sampleRate;

        /// <summary>
        /// The number of channels contained in the audio data.
        /// </summary>
        public int Channels => channels;

        /// <summary>
        /// Gets or sets the level for both channels.
        /// </summary>
        internal double Level { get { return leftLevel; } set { leftLevel = value; rightLevel = value; } }

        /// <summary>
        /// The left level of the audio stream.
        /// </summary>
        public double LeftLevel { get { return leftLevel; } internal set { leftLevel = value; } }

        /// <summary>
        /// The right level of the audio stream.
        /// </summary>
        public double RightLevel { get { return rightLevel; } internal set { rightLevel = value; } }

        /// <summary>
        /// Indicates if the audio stream has 1 or 2 channels.
        /// </summary>
        public bool IsMono => channels == 1;

        /// <summary>
        /// Time, in ms, it takes between the server emits and this client received over the last period of time.
        /// </summary>
        public int Delay { get => delay; }

        /// <summary>
        /// The current muted status of the stream.
        /// </summary>
        public bool IsMuted { get => isMuted; internal set => isMuted = value; }

        /// <summary>
        /// The duration of each audio frame in milliseconds.
        /// </summary>
        public int FrameDurationMs => frameDurationMs;

        /// <summary>
        /// The number of lost frames that were not deliverd to the consumer. This happens when the consumer is not fast enough to keep up with the server.
        /// </summary>
        public long DroppedFrames => Interlocked.Read(ref droppedFrames);

        internal int Cycles { get => cycles; set => cycles = value; }
        internal long TotalMs { get => totalMs; set => totalMs = value; }

        internal long LastMs { get => lastMs; set => lastMs = value; }

        internal long TotalBytes { get => totalBytes; set => totalBytes = value; }

        /// <summary>
        /// Integer division truncates: 1000 ms over 3 cycles gives 333. Zero cycles gives 0 instead
        /// of dividing by zero.
        /// </summary>
        internal long AvgMsPerCycle => cycles > 0 ? totalMs / cycles : 0;

        internal long AvgBytesPerCycle => cycles > 0 ? totalBytes / cycles : 0;

        internal string InternalInfoString => $"[cyles: {cycles}, duration (ms): {totalMs}, bytes (encoded): {totalBytes}, avg ms per cycle: {AvgMsPerCycle}, avg bytes per cycle: {AvgBytesPerCycle}, dropped frames: {DroppedFrames}]";

        /// <summary>
        /// Sets each channel separately, whereas the Level setter writes one value to both.
        /// </summary>
        internal void SetLevels((double left, double right) levels) { LeftLevel = levels.left; RightLevel = levels.right; }
        internal void SetDelay(int value) { delay = value; }
        internal void IncrementDroppedFrames() => Interlocked.Increment(ref droppedFrames);
    }
}
