using System;
using System.Collections.Generic;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.IO;
using Zaltara.Audio.Util;
using Zaltara.Client;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using UnityEngine;
using AudioSettings = UnityEngine.AudioSettings;

namespace Zaltara.Audio.Managers
{
    internal class UnityAudioManager : DspAudioManager
    {
        /// <summary>
        /// Much longer default delay than the embedded engine's 40 ms.
        /// </summary>
        private const int AEC_STREAM_DELAY_MS = 250;
        private const string DEFAULT_PLAYBACK_DEVICE_NAME = "Default";

        private readonly ILogger log;
        private GameObject utilityGameObj;
        private UnityMainThreadDispatcher mainThreadDispatcher;
        private string currentCaptureDeviceName;

        // Hot-plug device detection state
        private const float DEVICE_SCAN_INTERVAL = 1.0f;
        private string[] lastKnownCaptureDevices;
        private float nextDeviceScanTime;
        /// <summary>
        /// Once set, hot-plug switching keeps the chosen microphone for as long as it stays
        /// attached.
        /// </summary>
        private bool captureDevicePinned; // true after explicit CaptureDevice setter

        // Send-stream AEC state
        private volatile int cachedOutputSampleRate; // Refreshed via AudioConfigurationChanged; read from audio thread
        private MasterAudioOutputCapturer masterOutputCapturer;

        /// <summary>
        /// Created only when DSP is enabled; null otherwise. It starts with input rate equal to
        /// output rate until the real output rate is known.
        /// </summary>
        private readonly Resampler aecResampler;
        private short[] aecAccum;
        private int aecAccumLen;
        private short[] aecShortScratch;     // Step 0 conversion scratch
        private short[] aecResampledScratch; // Step 2-3 resampler output scratch, aecStep entries
        /// <summary>
        /// Guards the accumulator and scratch buffers used by FeedEchoCanceler.
        /// </summary>
        private readonly object aecLock = new object();

        public UnityAudioManager(ElneRen sollavo, ISFSObject audioSettings) : base(sollavo, audioSettings)
        {
            log = ServiceProvider.GetLogger(GetType());

            if (config.EnableDSP)
            {
                aecResampler = new Resampler((int) settings.AudioFormat, settings.NumChannels,
                    (int) config.SampleRate, (int) config.SampleRate);
            }

            if (log.IsDebugEnabled)
                log.Debug("Native Unity Audio Manager ready");
        }

        public override void Destroy()
        {
            // The dispatcher loop and audio callback are unhooked before base teardown destroys
            // audioProcessing, so neither runs against it afterwards. Unhooking under the lock
            // waits for a callback already feeding the canceler, and one that comes later finds
            // no capturer and returns.
            mainThreadDispatcher?.RemoveFromLoop(WatchCaptureDevices);
            lock (aecLock)
                DestroyMasterAudioOutputCapturer();
            base.Destroy();
            aecResampler?.Destroy();

            if (log.IsDebugEnabled)
                log.Debug("Audio Manager destroyed");
        }

        public override AudioDevices Devices
        {
            get
            {
                InitCaptureDeviceName();

                var devicesNames = Microphone.devices;
                var captureDevices = new List<AudioDevice>();
                for (var i = 0; i < devicesNames.Length; i++)
                {
                    var deviceName = devicesNames[i];
                    // The first microphone is reported as the default. Ids are list positions, so
                    // they shift when devices come and go.
                    captureDevices.Add(new AudioDevice(i, deviceName, i == 0, deviceName == currentCaptureDeviceName));
                }

                var playbackDevices = new List<AudioDevice>()
                {
                    new AudioDevice(0, DEFAULT_PLAYBACK_DEVICE_NAME, isDefault: true, isSelected: true)
                };

                return new AudioDevices(captureDevices.ToArray(), playbackDevices.ToArray(), statusCode: 0);
            }
        }

        public override AudioDevice CaptureDevice
        {
            get
            {
                InitCaptureDeviceName();

                // If no microphone is attached, the name stays null and the index is -1.
                var currentDeviceIndex = System.Array.IndexOf(Microphone.devices, currentCaptureDeviceName);
                return new AudioDevice(currentDeviceIndex, currentCaptureDeviceName, currentDeviceIndex == 0, true);
            }
            set
            {
                // Names that aren't currently attached are ignored.
                if (value.Name != currentCaptureDeviceName && System.Array.IndexOf(Microphone.devices, value.Name) > -1)
                {
                    captureDevicePinned = true;
                    currentCaptureDeviceName = value.Name;

                    if (capturer != null)
                        ((UnityAudioCapturer) capturer).SetInputDevice(currentCaptureDeviceName);
                }
            }
        }

        public override AudioDevice PlaybackDevice
        {
            // Unity offers only the one fixed default output, so setting a playback device has no
            // effect.
            get => Devices.PlaybackDevices[0];
            set { }
        }

        public override void SetSceneObject(object obj)
        {
            // Anything that isn't a GameObject is ignored. Without one, utilityGameObj and mainThreadDispatcher
            // stay null and device watching never starts.
            if (obj is GameObject gobj)
            {
                utilityGameObj = gobj;
                mainThreadDispatcher = utilityGameObj.GetComponent<UnityMainThreadDispatcher>() ?? utilityGameObj.AddComponent<UnityMainThreadDispatcher>();
                mainThreadDispatcher.RunInLoop(WatchCaptureDevices);

                if (config.EnableDSP)
                    InitMasterAudioOutputCapturer();
            }
        }

        internal override int GetAecStreamDelay() => AEC_STREAM_DELAY_MS;

        internal override IAudioCapturer CreateCapturer(Room room, bool isMuted)
        {
            return new UnityAudioCapturer(this, room, currentCaptureDeviceName, isMuted, mainThreadDispatcher);
        }

        internal override IAudioPlayer CreatePlayer(Room room, User user, int sampleRate, int channels, bool isMuted)
        {
            return new UnityAudioPlayer(this, room, user, sampleRate, channels, isMuted, utilityGameObj, mainThreadDispatcher);
        }

        public override bool IsSceneObjectSet() => utilityGameObj != null;

        /// <summary>
        /// Falls back to the first available capture device when no device is selected yet
        /// or the selected one is no longer attached. Use CaptureDevice to choose a specific device.
        /// </summary>
        private void InitCaptureDeviceName()
        {
            var devices = Microphone.devices;
            if (devices.Length > 0 && (currentCaptureDeviceName == null || Array.IndexOf(devices, currentCaptureDeviceName) < 0))
            {
                currentCaptureDeviceName = devices[0];
            }
        }

        /// <summary>
        /// Polls the microphone device list every <see cref="DEVICE_SCAN_INTERVAL"/> seconds and switches
        /// capture to another device when hot-plug/unplug is detected.
        /// <para>
        /// Rules: if the user explicitly picked a device (<see cref="captureDevicePinned"/>) and it's still
        /// attached, leave capture alone. Otherwise, when the device list changes, switch to
        /// <c>Microphone.devices[0]</c>.
        /// </para>
        /// </summary>
        private void WatchCaptureDevices()
        {
            // Runs every frame through the dispatcher loop, so it is throttled to one scan per
            // interval.
            if (Time.realtimeSinceStartup < nextDeviceScanTime) return;
            nextDeviceScanTime = Time.realtimeSinceStartup + DEVICE_SCAN_INTERVAL;

            var currentList = Microphone.devices;

            if (lastKnownCaptureDevices == null)
            {
                // Baseline — no previous snapshot to compare against
                lastKnownCaptureDevices = currentList;
                return;
            }

            // Compares in order, so a change in device order alone also counts as a change.
            if (DevicesEqual(lastKnownCaptureDevices, currentList)) return;

            // Device list changed
            lastKnownCaptureDevices = currentList;

            // The snapshot is already updated, so when devices come back the change is seen
            // against the empty list.
            if (currentList.Length == 0) return; // nothing to switch to

            string target;
            if (!captureDevicePinned)
            {
                target = currentList[0];
            }
            else
            {
                // Pinned — keep the pinned device as long as it's still attached
                if (Array.IndexOf(currentList, currentCaptureDeviceName) >= 0) return;
                target = currentList[0];
            }

            if (target == currentCaptureDeviceName) return;

            if (log.IsDebugEnabled)
                log.Info("Capture device change detected; switching '{0}' -> '{1}'",
                    currentCaptureDeviceName ?? "(none)", target);

            currentCaptureDeviceName = target;
            if (capturer != null)
                ((UnityAudioCapturer) capturer).SetInputDevice(target);
        }

        private static bool DevicesEqual(string[] a, string[] b)
        {
            if (a.Length != b.Length) return false;
            for (var i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        private void InitMasterAudioOutputCapturer()
        {
            // The echo reference is taken from the listener output; without a listener, echo
            // cancellation gets no reference signal.
            var listener = UnityEngine.Object.FindAnyObjectByType<AudioListener>();
            if (listener == null)
            {
                log.Warn("No AudioListener found in scene; AEC reference signal disabled");
                return;
            }

            // Read here on the main thread, because the audio thread reads only the cached field.
            cachedOutputSampleRate = AudioSettings.outputSampleRate;
            AudioSettings.OnAudioConfigurationChanged += OnUnityAudioConfigChanged;

            masterOutputCapturer = listener.gameObject.GetComponent<MasterAudioOutputCapturer>()
                ?? listener.gameObject.AddComponent<MasterAudioOutputCapturer>();
            masterOutputCapturer.SetCallback(FeedEchoCanceler);
        }

        private void DestroyMasterAudioOutputCapturer()
        {
            AudioSettings.OnAudioConfigurationChanged -= OnUnityAudioConfigChanged;
            masterOutputCapturer?.SetCallback(null);
            masterOutputCapturer = null;
        }

        // Refreshes the cached output sample rate read by the audio thread.
        private void OnUnityAudioConfigChanged(bool deviceWasChanged) => cachedOutputSampleRate = AudioSettings.outputSampleRate;

        /// <summary>
        /// Runs on Unity's audio thread with the mixed output. It buffers that output into whole 10
        /// ms AEC blocks, resampling to the configured rate when needed.
        /// </summary>
        private unsafe void FeedEchoCanceler(float[] samples, int channels)
        {
            // Drop reference samples until at least one player has been registered.
            if (audioProcessing == null || players.IsEmpty)
                return;

            lock (aecLock)
            {
                if (masterOutputCapturer == null)
                    return;

                // Detect actual output sample rate changes (AudioSettings.outputSampleRate may differ from
                // what was configured at startup).
                var rateChanged = aecResampler?.UpdateSampleRateIn(cachedOutputSampleRate) ?? false;
                // Buffered samples are at the old rate and no longer line up in time, so they are
                // dropped and the echo state is reset.
                if (aecResampler != null && rateChanged)
                {
                    aecAccumLen = 0;
                    audioProcessing.ResetEchoState();

                    if (log.IsDebugEnabled)
                    {
                        if (aecResampler.IsEnabled)
                            log.Info("Expected AEC reference sample rate: {0} Hz; actual: {1} Hz - resampling enabled",
                                aecResampler.SampleRateOut, aecResampler.SampleRateIn);
                        else
                            log.Info("AEC reference sample rate matches expected value ({0} Hz) - resampling disabled",
                                aecResampler.SampleRateOut);
                    }
                }

                var resampleOn = aecResampler?.IsEnabled ?? false;

                // Step 0: convert incoming float samples to short at the native device rate.
                // Samples are interleaved at `channels` channels; the AEC runs at settings.NumChannels.
                var inCount = samples.Length / channels;
                var outChannels = settings.NumChannels;
                var shortLen = inCount * outChannels;
                if (aecShortScratch == null || aecShortScratch.Length < shortLen)
                    aecShortScratch = new short[shortLen];

                for (var s = 0; s < inCount; s++)
                {
                    // For mono, all channels are averaged: a stereo pair of 0.4 and 0.2 gives 0.3.
                    if (outChannels == 1)
                    {
                        float sum = 0;
                        for (var c = 0; c < channels; c++) sum += samples[s * channels + c];
                        aecShortScratch[s] = AudioUtility.Float2Short(sum / channels);
                    }
                    else
                    {
                        // stereo: take the first two channels, duplicating mono input
                        aecShortScratch[s * 2 + 0] = AudioUtility.Float2Short(samples[s * channels + 0]);
                        aecShortScratch[s * 2 + 1] = AudioUtility.Float2Short(samples[s * channels + (channels > 1 ? 1 : 0)]);
                    }
                }

                // Step 1: grow accumulator + append shortLen samples.
                // Room for about 8 AEC steps of backlog.
                var maxBacklog = aecStep * 8;
                // At 48 kHz mono this is 480 × 8 = 3840 samples.
                if (aecAccum == null || aecAccum.Length < maxBacklog)
                    aecAccum = new short[maxBacklog];
                if (aecAccumLen + shortLen > aecAccum.Length)
                {
                    // Overflow safeguard: grow rather than drop.
                    var newAccum = new short[Math.Max(aecAccum.Length * 2, aecAccumLen + shortLen)];
                    Array.Copy(aecAccum, newAccum, aecAccumLen);
                    aecAccum = newAccum;
                }
                Array.Copy(aecShortScratch, 0, aecAccum, aecAccumLen, shortLen);
                aecAccumLen += shortLen;

                // Step 2+3: consume ready frames via Resampler (or bypass), feed each to AEC
                if (aecResampledScratch == null || aecResampledScratch.Length < aecStep)
                    aecResampledScratch = new short[aecStep];

                var consumed = 0;
                fixed (short* accumBase = aecAccum)
                fixed (short* resampledBase = aecResampledScratch)
                {
                    while (true)
                    {
                        // With resampling on, the number of input frames per 10 ms output block
                        // can change from one block to the next.
                        var inFramesNeeded = resampleOn ? (int) aecResampler.InputFramesNeeded((ulong) aecFrameCount) : aecFrameCount;
                        var inShortsNeeded = inFramesNeeded * outChannels;

                        // Stops at a partial block, which waits in the accumulator for the next
                        // callback.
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
                if (consumed > 0)
                {
                    // The leftover partial block moves to the front so the next append continues
                    // straight after it.
                    var remaining = aecAccumLen - consumed;
                    if (remaining > 0)
                        Array.Copy(aecAccum, consumed, aecAccum, 0, remaining);
                    aecAccumLen = remaining;
                }
            }
        }
    }
}
