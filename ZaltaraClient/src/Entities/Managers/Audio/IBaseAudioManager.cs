/*
 * Declares the internal audio controls: a capture streaming session per room with mute toggling,
 * per-user playback streams that are started, fed raw bytes and stopped by user id, a queue
 * processing step, and queries on streaming and channel count.
 */
namespace Zaltara.Client.Entities.Managers.Audio
{
    interface IBaseAudioManager
    {
        void Destroy();

        void StartStreamingSession(int roomId, bool isMuted);

        void StopStreamingSession();

        void ToggleCaptureMuted();

        void SetPlaybackMuted(int userId, bool isMuted);

        void StartPlaybackStream(int roomId, int userId, int sampleRate, int channels, bool isMuted);

        void WritePlaybackStreamData(int userId, byte[] data);

        void StopPlaybackStream(int userId);

        bool IsSceneObjectSet();

        int GetCaptureChannels();

        void ProcessAudioQueue();

        bool IsStreaming();

        bool IsStreaming(Room room);
    }
}
