/*
 * Drives capture and playback through a native AudioEngine library. The constructor starts the
 * engine with the processing instance built by DspAudioManager. The playback device is opened
 * before the base class starts a streaming session and closed before the base class stops one. The
 * device properties read and select devices inside the engine and restart the live capturer or
 * players when the selection changes.
 */
using System;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.IO;
using Zaltara.Client;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.Managers
{
    internal class EmbeddedAudioManager : DspAudioManager
    {
        /// <summary>
        /// Echo delay used when the configured AecStreamDelayMs is negative.
        /// </summary>
        private const int AEC_STREAM_DELAY_MS = 40;

        private readonly ILogger log;
        private readonly int playbackDeviceSampleRate;
        private readonly int playbackDevicePeriodSizeInFrames;

        public EmbeddedAudioManager(ElneRen sollavo, ISFSObject audioSettings) : base(sollavo, audioSettings)
        {
            log = ServiceProvider.GetLogger(GetType());

            playbackDeviceSampleRate = (int) sollavo.Config.Audio.SampleRate;
            // Period size in frames, using integer division: 48000 Hz with a 20 ms chunk gives
            // 48000 * 20 / 1000 = 960 frames.
            playbackDevicePeriodSizeInFrames = playbackDeviceSampleRate * settings.ChunkSizeMillis / 1000;

            // audioProcessing already exists at this point because the base constructor built it;
            // a failure throws SOLLAVOException and aborts construction.
            InitEngine(audioProcessing, sollavo.Config.Audio.EnableNativeDebug);

            if (log.IsDebugEnabled)
                log.Debug("Embedded Audio Manager ready");
        }

        /// <summary>
        /// Starts the native engine; the Godot hybrid manager captures through it too.
        /// </summary>
        internal static void InitEngine(AudioProcessing audioProcessing, bool enableNativeDebug)
        {
            try
            {
                // A missing native library is turned into an SOLLAVOException; a nonzero result means
                // initialization failed.
                var ret = AudioEngine.Init(audioProcessing, enableNativeDebug);
                if (ret != 0)
                {
                    throw new SOLLAVOException("Embedded AudioEngine library initialization failed");
                }
            }
            catch (DllNotFoundException)
            {
                throw new SOLLAVOException("Unable to load embedded AudioEngine library; dll/dylib/so file not found");
            }
        }

        public override void Destroy()
        {
            // base.Destroy first stops any session, which closes the playback device through the
            // override below, and destroys audioProcessing; the native engine is torn down last.
            base.Destroy();
            AudioEngine.Destroy();

            if (log.IsDebugEnabled)
                log.Debug("Embedded AudioEngine lib destroyed");
        }

        public override void StartStreamingSession(int roomId, bool isMuted)
        {
            // Opened before base creates the capturer, so a failure throws while capturer is still
            // null and the manager stays not streaming.
            var ret = AudioEngine.InitPlaybackDevice(playbackDeviceSampleRate, settings.NumChannels,
                (uint) playbackDevicePeriodSizeInFrames, null);
            if (!ret)
            {
                throw new SOLLAVOException("Embedded AudioEngine playback device initialization failed");
            }

            if (log.IsDebugEnabled)
                log.Debug("Embedded AudioEngine playback device initialized");

            base.StartStreamingSession(roomId, isMuted);
        }

        public override void StopStreamingSession()
        {
            // Closed before base stops the capturer and every player.
            AudioEngine.DestroyPlaybackDevice();

            if (log.IsDebugEnabled)
                log.Debug("Embedded AudioEngine playback device destroyed");

            base.StopStreamingSession();
        }

        public override AudioDevices Devices
        {
            get
            {
                var devices = AudioEngine.GetAudioDevicesList();
                // A nonzero status is only logged; the list is returned either way.
                if (devices.statusCode != 0)
                {
                    log.Error("Unable to retrieve list of audio devices");
                }

                return devices;
            }
        }

        public override AudioDevice CaptureDevice
        {
            get => AudioEngine.GetSelectedCaptureDevice();
            set
            {
                var currentDevice = AudioEngine.GetSelectedCaptureDevice();
                // value must not be null. Selecting the already-active id does nothing, and
                // otherwise a running capturer is restarted on the new device.
                if (currentDevice.Id != value.Id)
                {
                    AudioEngine.SetSelectedCaptureDevice(value.Id);

                    if (capturer != null)
                        ((EmbeddedAudioCapturer) capturer).Restart();
                }
            }
        }

        public override AudioDevice PlaybackDevice
        {
            get => AudioEngine.GetSelectedPlaybackDevice();
            set
            {
                var currentDevice = AudioEngine.GetSelectedPlaybackDevice();
                if (currentDevice.Id != value.Id)
                {
                    // The old device is closed before switching, then reopened with the same rate,
                    // channels and period. Each player is then restarted so it attaches to the new
                    // device.
                    AudioEngine.DestroyPlaybackDevice();

                    AudioEngine.SetSelectedPlaybackDevice(value.Id);
                    AudioEngine.InitPlaybackDevice(playbackDeviceSampleRate, settings.NumChannels,
                        (uint) playbackDevicePeriodSizeInFrames, null);

                    foreach (var item in players)
                    {
                        ((EmbeddedAudioPlayer) item.Value).Restart();
                    }
                }
            }
        }

        /// <summary>
        /// The embedded engine needs no scene object, which is why IsSceneObjectSet always reports
        /// true.
        /// </summary>
        public override void SetSceneObject(object obj)
        {
        }

        internal override int GetAecStreamDelay() => AEC_STREAM_DELAY_MS;

        internal override IAudioCapturer CreateCapturer(Room room, bool isMuted)
        {
            return new EmbeddedAudioCapturer(this, room, isMuted);
        }

        internal override IAudioPlayer CreatePlayer(Room room, User user, int sampleRate, int channels, bool isMuted)
        {
            return new EmbeddedAudioPlayer(this, room, user, sampleRate, channels, isMuted);
        }

        public override bool IsSceneObjectSet() => true;
    }
}
