using System;
using Godot;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.IO;
using Zaltara.Audio.Util;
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
    /// cancellation and resampling: with DSP on, what Godot plays on its Master bus is fed to the
    /// echo canceller as the far-end signal.
    /// </summary>
    internal class GodotAudioManager : DspAudioManager
    {
        /// <summary>
        /// Default echo delay when the config doesn't set one: playback goes through Godot's own
        /// mixer, as it goes through Unity's in UnityAudioManager, so the same 250 ms is used.
        /// </summary>
        private const int AEC_STREAM_DELAY_MS = 250;

        // Godot's Master bus is always bus 0.
        private const int MASTER_BUS = 0;

        private readonly ILogger log;
        private Node utilityNode;

        // Send-stream AEC state, as in UnityAudioManager; the tap exists only when DSP is enabled.
        private AudioEffectCapture masterCapture;
        private readonly Resampler aecResampler;
        private short[] aecAccum;
        private int aecAccumLen;
        private readonly short[] aecResampledScratch; // resampler output, aecStep entries

        public GodotAudioManager(ElneRen sollavo, ISFSObject audioSettings) : base(sollavo, audioSettings)
        {
            log = ServiceProvider.GetLogger(GetType());

            // Input rate starts equal to the output rate; FeedEchoCanceler updates it from Godot's
            // mix rate.
            if (config.EnableDSP)
            {
                aecResampler = new Resampler((int) settings.AudioFormat, settings.NumChannels,
                    (int) config.SampleRate, (int) config.SampleRate);
                aecResampledScratch = new short[aecStep];
            }

            if (log.IsDebugEnabled)
                log.Debug("Godot Audio Manager ready");
        }

        public override void Destroy()
        {
            if (utilityNode != null)
                ((SceneTree) Engine.GetMainLoop()).ProcessFrame -= ProcessPlayers;

            // The tap leaves the Master bus on the main thread, as GodotAudioCapturer's bus does.
            if (masterCapture != null)
                Callable.From(DestroyMasterAudioOutputCapturer).CallDeferred();

            base.Destroy();
            aecResampler?.Destroy();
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
        /// scene tree's frame loop and, with DSP on, puts a capture effect on the Master bus.
        /// </summary>
        public override void SetSceneObject(object obj)
        {
            if (obj is Node node)
            {
                if (utilityNode == null)
                {
                    ((SceneTree) Engine.GetMainLoop()).ProcessFrame += ProcessPlayers;

                    if (config.EnableDSP)
                        AudioServer.AddBusEffect(MASTER_BUS, masterCapture = new AudioEffectCapture());
                }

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
        /// its decoded audio into its generator, then what Godot played goes to the echo canceller.
        /// </summary>
        private void ProcessPlayers()
        {
            foreach (var item in players)
            {
                ((GodotAudioPlayer) item.Value).Process();
            }

            if (masterCapture != null)
                FeedEchoCanceler();
        }

        private void DestroyMasterAudioOutputCapturer()
        {
            for (var i = AudioServer.GetBusEffectCount(MASTER_BUS) - 1; i >= 0; i--)
            {
                if (AudioServer.GetBusEffect(MASTER_BUS, i) == masterCapture)
                    AudioServer.RemoveBusEffect(MASTER_BUS, i);
            }
        }

        /// <summary>
        /// Takes the Master bus output mixed since the last frame and buffers it into whole 10 ms AEC
        /// blocks, resampling to the configured rate when needed, as UnityAudioManager does with
        /// Unity's output. A partial block waits in the accumulator for the next frame.
        /// </summary>
        private unsafe void FeedEchoCanceler()
        {
            // Drop reference samples until at least one player has been registered.
            if (players.IsEmpty)
            {
                masterCapture.ClearBuffer();
                return;
            }

            // Buffered samples are at the old rate and no longer line up in time, so they are
            // dropped and the echo state is reset.
            if (aecResampler.UpdateSampleRateIn((int) AudioServer.GetMixRate()))
            {
                aecAccumLen = 0;
                audioProcessing.ResetEchoState();
            }

            var resampleOn = aecResampler.IsEnabled;
            var outChannels = settings.NumChannels;

            // Step 0+1: convert Godot's stereo frames to short at the mix rate straight into the
            // accumulator; the AEC runs at settings.NumChannels.
            var frames = masterCapture.GetBuffer(masterCapture.GetFramesAvailable());
            var needed = aecAccumLen + frames.Length * outChannels;
            if (aecAccum == null || aecAccum.Length < needed)
                Array.Resize(ref aecAccum, Math.Max(aecStep * 8, needed));

            foreach (var frame in frames)
            {
                // For mono, both sides are averaged, so panned 2D and 3D players count too.
                if (outChannels == 1)
                {
                    aecAccum[aecAccumLen++] = AudioUtility.Float2Short((frame.X + frame.Y) / 2);
                }
                else
                {
                    aecAccum[aecAccumLen++] = AudioUtility.Float2Short(frame.X);
                    aecAccum[aecAccumLen++] = AudioUtility.Float2Short(frame.Y);
                }
            }

            // Step 2+3: consume ready frames via Resampler (or bypass), feed each to AEC
            var consumed = 0;
            fixed (short* accumBase = aecAccum)
            fixed (short* resampledBase = aecResampledScratch)
            {
                while (true)
                {
                    var inFramesNeeded = resampleOn ? (int) aecResampler.InputFramesNeeded((ulong) aecFrameCount) : aecFrameCount;
                    var inShortsNeeded = inFramesNeeded * outChannels;

                    if (aecAccumLen - consumed < inShortsNeeded) break;

                    var inPtr = accumBase + consumed;
                    if (resampleOn)
                    {
                        aecResampler.ProcessFrames(inPtr, (ulong) inFramesNeeded, resampledBase, (ulong) aecFrameCount);
                        audioProcessing.ProcessEchoPlayback(resampledBase, aecFrameCount);
                    }
                    else
                    {
                        audioProcessing.ProcessEchoPlayback(inPtr, aecFrameCount);
                    }

                    consumed += inShortsNeeded;
                }
            }

            // Step 4: shift remaining unconsumed samples to the front of the accumulator
            var remaining = aecAccumLen - consumed;
            if (consumed > 0 && remaining > 0)
                Array.Copy(aecAccum, consumed, aecAccum, 0, remaining);
            aecAccumLen = remaining;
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
