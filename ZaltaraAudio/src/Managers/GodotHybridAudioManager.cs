using Zaltara.Audio.Embedded;
using Zaltara.Audio.IO;
using Zaltara.Client;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.Managers
{
    /// <summary>
    /// Godot manager joining the two paths. Capture goes through the native AudioEngine, as in
    /// EmbeddedAudioManager (EmbeddedAudioCapturer, native capture devices). Playback goes through
    /// Godot, as in GodotAudioManager (GodotAudioPlayer on the scene node, positional with the 2D
    /// and 3D player types; Godot's output devices), so no native playback device is opened.
    /// </summary>
    internal class GodotHybridAudioManager : GodotAudioManager
    {
        private readonly ILogger log;

        public GodotHybridAudioManager(ElneRen sollavo, ISFSObject audioSettings) : base(sollavo, audioSettings)
        {
            log = ServiceProvider.GetLogger(GetType());

            EmbeddedAudioManager.InitEngine(audioProcessing, config.EnableNativeDebug);

            if (log.IsDebugEnabled)
                log.Debug("Godot Hybrid Audio Manager ready");
        }

        public override void Destroy()
        {
            base.Destroy();
            AudioEngine.Destroy();
        }

        public override AudioDevices Devices
        {
            get
            {
                var devices = AudioEngine.GetAudioDevicesList();
                if (devices.statusCode != 0)
                {
                    log.Error("Unable to retrieve list of audio devices");
                }

                return new AudioDevices(devices.CaptureDevices, base.Devices.PlaybackDevices, devices.statusCode);
            }
        }

        public override AudioDevice CaptureDevice
        {
            get => AudioEngine.GetSelectedCaptureDevice();
            set
            {
                var currentDevice = AudioEngine.GetSelectedCaptureDevice();
                if (currentDevice.Id != value.Id)
                {
                    AudioEngine.SetSelectedCaptureDevice(value.Id);

                    if (capturer != null)
                        ((EmbeddedAudioCapturer) capturer).Restart();
                }
            }
        }

        internal override IAudioCapturer CreateCapturer(Room room, bool isMuted)
        {
            return new EmbeddedAudioCapturer(this, room, isMuted);
        }
    }
}
