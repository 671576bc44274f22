/*
 * Contract for a per-stream player: start and stop, feed it incoming data, and toggle its mute
 * state.
 */
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;

namespace Zaltara.Audio.IO
{
    internal interface IAudioPlayer
    {
        AudioStreamInfo StreamInfo { get; }

        void Start();
        void Stop();

        void ProcessData(byte[] data);

        void ToggleMute(bool isMuted);
    }
}
