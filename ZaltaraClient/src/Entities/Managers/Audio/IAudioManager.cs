using Zaltara.Client.Entities.Audio;

namespace Zaltara.Client.Entities.Managers.Audio
{
    /// <summary>
    /// Provides the client API to manage audio streaming
    /// </summary>
    public interface IAudioManager
    {
        /// <summary>
        /// The audio engine version string
        /// </summary>
        string Version
        {
            get;
        }

        /// <summary>
        /// The available capture and playback devices
        /// </summary>
        AudioDevices Devices
        {
            get;
        }

        /// <summary>
        /// The device used to capture audio
        /// </summary>
        AudioDevice CaptureDevice
        {
            get;
            set;
        }

        /// <summary>
        /// The device used to play back audio
        /// </summary>
        AudioDevice PlaybackDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the audio capture is muted
        /// </summary>
        bool IsMuted
        {
            // There is no setter. Capture mute is changed elsewhere, for example through
            // IBaseAudioManager.ToggleCaptureMuted.
            get;
        }

        /// <summary>
        /// Returns the stream information of the specified user
        /// </summary>
        AudioStreamInfo GetAudioStreamInfo(int userId);

        bool IsStreaming();

        /// <summary>
        /// The parameterless overload asks about streaming in general. This one narrows the
        /// question to a single Room.
        /// </summary>
        bool IsStreaming(Room room);

        /// <summary>
        /// Takes a plain object. IBaseAudioManager.IsSceneObjectSet reports whether one has been
        /// given.
        /// </summary>
        void SetSceneObject(object obj);

        /// <summary>
        /// HasUserPermission reports whether the permission was granted.
        /// </summary>
        void RequestUserPermission();

        /// <summary>
        /// Indicates if the user granted the permission to use the audio devices
        /// </summary>
        bool HasUserPermission
        {
            get;
        }

    }
}
