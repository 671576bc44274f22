/*
 * Read-only description of one user's audio stream in a room: its format (sample rate, channels,
 * mono flag, frame duration), left and right levels, delay, mute state and dropped frame count.
 */
namespace Zaltara.Client.Entities.Audio
{
    public interface IAudioStreamInfo
    {
        public int Id { get; }

        public Room Room { get; }

        /// <summary>
        /// The user who's streaming
        /// </summary>
        public User User { get; }          

        public int SampleRate { get; }        

        public int Channels { get; }          

        public double LeftLevel { get; }     

        public double RightLevel { get; }    

        public bool IsMono { get; }

        public int Delay { get; }

        public bool IsMuted { get; }

        public int FrameDurationMs { get; } 

        public long DroppedFrames {  get; }
    }
}
