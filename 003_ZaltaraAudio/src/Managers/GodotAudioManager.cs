using System;
using Godot;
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
    /// Godot manager: captures through GodotAudioCapturer and plays through GodotAudioPlayer, both
    /// on the scene node given with SetSceneObject. The native library is used only for echo
    /// cancellation and capture resampling.
    /// </summary>
    internal class GodotAudioManager : DspAudioManager
    {
        /// <summary>
        /// Default echo delay when the config doesn't set one: playback goes through Godot's own
        /// mixer, as it goes through Unity's in UnityAudioManager, so the same 250 ms is used.
        /// </summary>
        private const int AEC_STREAM_DELAY_MS = 250;

        private readonly ILogger log;
        private Node utilityNode;

        public GodotAudioManager(ElneRen sollavo, ISFSObject audioSettings) : base(sollavo, audioSettings)
        {
            log = ServiceProvider.GetLogger(GetType());

            if (log.IsDebugEnabled)
                log.Debug("Godot Audio Manager ready");
        }

        public override void Destroy()
        {
            if (utilityNode != null)
                ((SceneTree) Engine.GetMainLoop()).ProcessFrame -= ProcessPlayers;

            base.Destroy();
        }

        public override AudioDevices Devices => new AudioDevices(
            ListDevices(AudioServer.GetInputDeviceList(), AudioServer.InputDevice),
            ListDevices(AudioServer.GetOutputDeviceList(), AudioServer.OutputDevice),
            statusCode: 0);

        public override AudioDevice CaptureDevice
        {
            get => Array.Find(Devices.CaptureDevices, d => d.IsSelected);
            // Godot moves the running microphone stream to the new device itself.
            set => AudioServer.InputDevice = value.InnerName;
        }

        public override AudioDevice PlaybackDevice
        {
            get => Array.Find(Devices.PlaybackDevices, d => d.IsSelected);
            // Godot moves every player to the new device itself.
            set => AudioServer.OutputDevice = value.InnerName;
        }

        /// <summary>
        /// Anything that isn't a Node is ignored. The first node also hooks the players to the
        /// scene tree's frame loop.
        /// </summary>
        public override void SetSceneObject(object obj)
        {
            if (obj is Node node)
            {
                if (utilityNode == null)
                    ((SceneTree) Engine.GetMainLoop()).ProcessFrame += ProcessPlayers;

                utilityNode = node;
            }
        }

        public override bool IsSceneObjectSet() => utilityNode != null;

        internal override int GetAecStreamDelay() => AEC_STREAM_DELAY_MS;

        internal override IAudioCapturer CreateCapturer(Room room, bool isMuted)
        {
            return new GodotAudioCapturer(this, room, isMuted, utilityNode);
        }

        internal override IAudioPlayer CreatePlayer(Room room, User user, int sampleRate, int channels, bool isMuted)
        {
            return new GodotAudioPlayer(this, room, user, sampleRate, channels, isMuted, utilityNode);
        }

        /// <summary>
        /// Runs on the main thread once per frame, before the nodes' _Process: each player pushes
        /// its decoded audio into its generator.
        /// </summary>
        private void ProcessPlayers()
        {
            foreach (var item in players)
            {
                ((GodotAudioPlayer) item.Value).Process();
            }
        }

        /// <summary>
        /// Ids are list positions; Godot lists its "Default" device first.
        /// </summary>
        private static AudioDevice[] ListDevices(string[] names, string selected)
        {
            var devices = new AudioDevice[names.Length];
            for (var i = 0; i < names.Length; i++)
            {
                devices[i] = new AudioDevice(i, names[i], i == 0, names[i] == selected);
            }

            return devices;
        }
    }
}
