using System;
using System.Collections.Concurrent;
using Zaltara.Audio.Managers;
using Zaltara.Client.Entities;
using ISFSEvent = Zaltara.Client.Core.ApiEvent;
using Zaltara.Client.Requests;
using Godot;
using Zaltara.Client.Entities.Audio;
using Zaltara.Audio.Embedded;
using System.Runtime.InteropServices;
using Zaltara.Client.Logging;
using Zaltara.Audio.Util;
using Zaltara.Client.Core;
using Zaltara.Client.Requests.Audio;
using Zaltara.Client.Util;
using Zaltara.Client.Util.Audio;

namespace Zaltara.Audio.IO
{
    /// <summary>
    /// Plays one remote user's voice stream by decoding packets into a sample queue that Process
    /// drains into a Godot generator, bending the pitch scale to keep queued delay in check.
    /// </summary>
    internal class GodotAudioPlayer : BaseAudioPlayer
    {
        private readonly ILogger log;

        /// <summary>
        /// Holds interleaved samples, so a stereo frame is two entries; counts compared against it
        /// must be multiplied by the channel count.
        /// </summary>
        private readonly ConcurrentQueue<float> pcmQueue;

        /// <summary>
        /// Sized to one period of interleaved samples and reused by every PushData call, so each
        /// decode yields exactly this many samples.
        /// </summary>
        private readonly float[] outputPcm;

        // Temp buffer for output OPUS interpolation
        private readonly float[] opusTempBuffer;

        // The node which will run our ASP/2D/3D
        private readonly Node utilityNode;

        // ASP node which will be used
        private AudioStreamPlayerWrapper? aspw;

        // 2023-10-27 HotFix, AudioStreamGeneratorPlayback.can_push_buffer() method not available, using GetFramesAvailable() instead
        private AudioStreamGeneratorPlayback? asgp;

        // Pitch scale for real-time adjustment of local latency
        private float lastAppliedPitch = 1.0f;

        private readonly bool exposeAudioStreamPlayer;

        /// <summary>
        /// The player node is not created here; Start must run before Process does anything.
        /// </summary>
        public GodotAudioPlayer(BaseAudioManager manager, Room room, User user, int sampleRate, int channels, bool isMuted, Node utilityNode) : base(manager, room, user, sampleRate, channels, isMuted)
        {
            log = ServiceProvider.GetLogger(GetType());

            this.utilityNode = utilityNode;
            pcmQueue = new ConcurrentQueue<float>();

            // Initialize the output
            outputPcm = new float[periodSizeInFrames * streamInfo.Channels];

            // Temp buffer to decode Opus c/delta frames during packet loss
            opusTempBuffer = new float[4096];

            exposeAudioStreamPlayer = manager.sollavo.Config.Audio.ExposeAudioAsset;
        }

        /// <summary>
        /// Builds the generator player and marks the player running; the generator holds a tenth of
        /// a second of audio.
        /// </summary>
        public override void Start()
        {
            // Create AudioStreamPlayer and its generator
            var asg = new AudioStreamGenerator
            {
                MixRate = streamInfo.SampleRate,
                BufferLength = 1.0f / 10,
            };

            aspw = new(manager.config.GodotStreamPlayerType, asg);

            // This will add the AudioStreamPlayer to the current scene: this is needed to actually push PCM data thru
            if (!exposeAudioStreamPlayer)
            {
                // Deferred because scene-tree changes must happen on the main thread. When the
                // asset is exposed, the manager receives the node instead and is responsible for
                // placing it in a scene.
                utilityNode.CallDeferred("add_child", [aspw.GetNode()]);
            }


            // Play the fukking thing now!
            manager.OnPlaybackStart(StreamInfo, exposeAudioStreamPlayer ? aspw.GetNode() : null);

            // Set last so Process ignores the player until the node exists.
            status = PlaybackStatus.RUN;
        }

        /// <summary>
        /// Decoding is serialized on decoderLock; every decoded sample is queued, so the queue
        /// keeps growing if Process stops draining it. While muted nothing is queued, as Process
        /// drains nothing then.
        /// </summary>
        public override void PushData(byte[] outputBytes)
        {
            if (streamInfo.IsMuted)
                return;

            lock (decoderLock)
                decoder.Decode(outputBytes, outputPcm, periodSizeInFrames, false);

            // Enqueue decoded samples
            for (int i = 0; i < outputPcm.Length; i++)
            {
                pcmQueue.Enqueue(outputPcm[i]);
            }
        }

        /// <summary>
        /// The status flip takes effect at once so Process stops pushing, while node teardown waits
        /// for the main thread.
        /// </summary>
        public override void Stop()
        {
            status = PlaybackStatus.STOP;

            // Need to defer the call from the player thread since it's interacting with the scene tree
            Callable.From(DeferredStop).CallDeferred();
        }

        /// <summary>
        /// Runs on the main thread. A node already freed with its scene raises
        /// ObjectDisposedException, which is logged and swallowed.
        /// </summary>
        private void DeferredStop()
        {
            try
            {
                aspw.Stop();

                // Remove and free AudioStreamPlayer
                if (!exposeAudioStreamPlayer)
                {
                    utilityNode.RemoveChild(aspw.GetNode());
                    aspw.GetNode().QueueFree();
                }
            }
            catch (ObjectDisposedException e)
            {
                log.Exception(LogLevel.DEBUG, e);
                // Ignore
            }
        }

        public override void ToggleMute(bool isMuted)
        {
            base.ToggleMute(isMuted);

            if (isMuted) 
            {
                // Dropping queued audio on mute keeps stale speech from playing on unmute and
                // resets the measured delay.
                pcmQueue.Clear();
            }
        }

        /// <summary>
        /// Called every frame. Reads up to one period scaled by the current pitch, fills any
        /// shortfall by interpolation or silence, pushes the samples, and then retunes the pitch
        /// from the queue depth.
        /// </summary>
        public void Process()
        {
            if (status != PlaybackStatus.RUN) 
                return;

            if (aspw == null || !aspw.IsValid || !aspw.Playing)
                return;

            try
            {
                // 2023-10-27 HotFix, AudioStreamGeneratorPlayback.can_push_buffer() method not available, using GetFramesAvailable() instead
                if (asgp == null)
                    asgp = aspw.GetStreamPlayback();


                // Zero means the generator buffer is full; pushing more would overflow it.
                int framesAvailable = asgp.GetFramesAvailable();

                if (framesAvailable == 0)
                    return;

                // At a pitch above 1 the player consumes faster, so more frames are read; for
                // example, a period of 960 at a pitch of 1.05 gives 1008.
                int predFramesToRead = (int)(periodSizeInFrames * lastAppliedPitch);
                // This is a count of interleaved samples rather than frames, and it is capped by
                // the space the generator has free.
                int samplesToRead = Math.Min(predFramesToRead, framesAvailable) * StreamInfo.Channels;

                int itemsInQueue = pcmQueue.Count;

                bool useOpusInterpolation = manager.config.UseOpusInterpolation;

                // Starts as silence, so whatever is not filled below plays as silence, including
                // everything while muted.
                float[] playbackBuffer = new float[samplesToRead];

                int opusFrames = 0;

                try
                {
                    // Only play out and update Monitor if not muted
                    if (!streamInfo.IsMuted)
                    {
                        // Check if we have enough samples to fill the whole audio asset frame
                        // Now, because we're pitch shifting (LatencyMax -> push less data, LatencyMin -> push more data), we can miss a few samples but
                        //  we still have a full pcmQueue, thus missing 'reading' from pcmFromDecoder will... jam up our pcmQueue.
                        // We need to use predFramesToRead to agree on how many items we need stay in the queue!
                        if (itemsInQueue < samplesToRead)
                        {
                            if (useOpusInterpolation)
                            {
                                // pcmQueue is shitty, either has missing samples or no chunk, we don't have anything in our ASP yet just go up to pcmQueue.Count
                                int n = DrainQueue(playbackBuffer);
                                // For example, with 1008 samples wanted in stereo and 400 drained,
                                // this gives 304 missing frames.
                                int missingFrames = (playbackBuffer.Length - n) / StreamInfo.Channels;

                                // The playbackBuffer has `n` corresponding to the decoded PCM, the rest is silence.
                                // We know the amount of missing frames ( missingFrames ), which may not match a full Opus frame (20ms), so we can
                                // set this to... predFramesToRead!

                                // Have to align the missing frames to a full opus frame.
                                // For example, if we're missing 468 frames (pitch modified), we wanna have 592, which is the next full opus frame... with itself and 124 opus + 468 new pitch+delta-opuscodec -> 592
                                if ((missingFrames % predFramesToRead) != 0)
                                    opusFrames = predFramesToRead * (missingFrames / predFramesToRead + 1);
                                else
                                    opusFrames = missingFrames; // Just amount of Missing frames in Pitch Scale

                                if (log.IsDebugEnabled)
                                    log.Debug("Drained: {0}, Missing: {1}, Opus Frames: {2}", n, missingFrames, opusFrames);

                                // The interpolated length is rounded up to a whole multiple of
                                // predFramesToRead, but only missingFrames are copied below. The
                                // temp buffer holds 4096 floats, which bounds how large opusFrames
                                // times the channel count may be.
                                InterpolateMissingFrames(opusTempBuffer, opusFrames);

                                Array.Copy(opusTempBuffer, 0, playbackBuffer, n, missingFrames * StreamInfo.Channels);
                            }
                            else if (itemsInQueue > 0)
                            {
                                DrainQueue(playbackBuffer);
                            }

                        }
                        else
                        {
                            DrainQueue(playbackBuffer);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The playback buffer is still pushed after a failure, so a glitch becomes
                    // silence rather than a stall.
                    log.Warn("Error in playback loop: {0} -- FramesToRead: {1}, Opus frames: {2} ", e.ToString(), framesAvailable, opusFrames);
                }


                // Push current data on ASP
                for (int i = 0; i < playbackBuffer.Length; i += StreamInfo.Channels)
                {
                    // Godot generators take stereo frames; mono input is duplicated onto both
                    // sides.
                    Vector2 pcmFrame = new()
                    {
                        X = playbackBuffer[i],
                        Y = StreamInfo.IsMono ? playbackBuffer[i] : playbackBuffer[i + 1]
                    };

                    asgp.PushFrame(pcmFrame);
                }

                // Measure playback level?
                if (manager.config.MonitorInLevel)
                    StreamInfo.SetLevels(AudioUtility.MeasureLevel(playbackBuffer, StreamInfo.IsMono, manager.config.MonitoringMode));

                // Trigger local latency management: update Pitch Scale on ASP, automatic delay compensation
                int delayMs = MeasureDelay(pcmQueue.Count);
                // A return of -1 means no change. Any other value is applied as a percentage of
                // the current pitch, so for example 2 at a pitch of 1.0 gives 1.02.
                int pitch = ShiftPitch(delayMs, 1.0f, lastAppliedPitch);

                if (pitch > -1)
                {
                    float pitchScale = 1.0f + (lastAppliedPitch / 100f * pitch);

                    // Skips negligible changes so the player's pitch is not reassigned every
                    // frame.
                    if (Math.Abs(pitchScale - lastAppliedPitch) > 0.0001f)
                    {
                        lastAppliedPitch = pitchScale;
                        aspw.PitchScale = pitchScale;
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                // A freed node means playback is over, so the player stops itself rather than
                // throwing on every later frame.
                status = PlaybackStatus.STOP;
                log.Exception(LogLevel.DEBUG, e);
                // Ignore
            }
        }


        /// <summary>
        /// Returns how many samples were copied; the tail beyond that count is left untouched.
        /// </summary>
        private int DrainQueue(float[] dest)
        {
            int i = 0;

            for (; i < dest.Length; i++)
            {
                if (!pcmQueue.TryDequeue(out float item))
                    break;

                dest[i] = item;
            }

            return i;
        }

        /// <summary>
        /// Hides the three Godot player kinds behind one interface. Exactly one field is set,
        /// matching the type; unknown types fall back to the plain player.
        /// </summary>
        private class AudioStreamPlayerWrapper
        {
            private readonly GodotStreamPlayerType type;

            private AudioStreamPlayer? asp;
            private AudioStreamPlayer2D? asp2d;
            private AudioStreamPlayer3D? asp3d;

            public AudioStreamPlayerWrapper(GodotStreamPlayerType type, AudioStreamGenerator asg)
            {
                this.type = type;

                switch (type)
                {
                    case GodotStreamPlayerType.AudioStreamPlayer2D:
                        asp2d = new()
                        {
                            Stream = asg,
                            PitchScale = 1f,
                            Autoplay = true,
                        };
                        break;

                    case GodotStreamPlayerType.AudioStreamPlayer3D:
                        asp3d = new()
                        {
                            Stream = asg,
                            PitchScale = 1f,
                            Autoplay = true,
                        };
                        break;

                    case GodotStreamPlayerType.AudioStreamPlayer:
                    default:
                        asp = new()
                        {
                            Stream = asg,
                            PitchScale = 1f,
                            Autoplay = true,
                        };
                        break;
                }
            }

            public Node GetNode()
            {
                return type switch
                {
                    GodotStreamPlayerType.AudioStreamPlayer => asp,
                    GodotStreamPlayerType.AudioStreamPlayer2D => asp2d,
                    GodotStreamPlayerType.AudioStreamPlayer3D => asp3d,
                    _ => asp,
                };
            }

            public bool IsValid => GodotObject.IsInstanceValid(GetNode());

            public bool Playing
            {
                get
                {
                    return type switch
                    {
                        GodotStreamPlayerType.AudioStreamPlayer => asp.Playing,
                        GodotStreamPlayerType.AudioStreamPlayer2D => asp2d.Playing,
                        GodotStreamPlayerType.AudioStreamPlayer3D => asp3d.Playing,
                        _ => asp.Playing,
                    };
                }
            }


            public float PitchScale
            {
                get
                {
                    return type switch
                    {
                        GodotStreamPlayerType.AudioStreamPlayer => asp.PitchScale,
                        GodotStreamPlayerType.AudioStreamPlayer2D => asp2d.PitchScale,
                        GodotStreamPlayerType.AudioStreamPlayer3D => asp3d.PitchScale,
                        _ => asp.PitchScale,
                    };
                }

                set
                {
                    switch (type)
                    {
                        case GodotStreamPlayerType.AudioStreamPlayer:
                            asp.PitchScale = value;
                            break;
                        case GodotStreamPlayerType.AudioStreamPlayer2D:
                            asp2d.PitchScale = value;
                            break;
                        case GodotStreamPlayerType.AudioStreamPlayer3D:
                            asp3d.PitchScale = value;
                            break;
                        default:
                            asp.PitchScale = value;
                            break;
                    }
                }
            }


            public void Stop()
            {
                switch (type)
                {
                    case GodotStreamPlayerType.AudioStreamPlayer:
                        asp.Stop();
                        break;
                    case GodotStreamPlayerType.AudioStreamPlayer2D:
                        asp2d.Stop();
                        break;
                    case GodotStreamPlayerType.AudioStreamPlayer3D:
                        asp3d.Stop();
                        break;
                    default:
                        asp.Stop();
                        break;
                }
            }

            /// <summary>
            /// The cast holds only because the constructor always assigns an AudioStreamGenerator
            /// as the stream.
            /// </summary>
            public AudioStreamGeneratorPlayback GetStreamPlayback()
            {
                return type switch
                {
                    GodotStreamPlayerType.AudioStreamPlayer => (AudioStreamGeneratorPlayback)asp.GetStreamPlayback(),
                    GodotStreamPlayerType.AudioStreamPlayer2D => (AudioStreamGeneratorPlayback)asp2d.GetStreamPlayback(),
                    GodotStreamPlayerType.AudioStreamPlayer3D => (AudioStreamGeneratorPlayback)asp3d.GetStreamPlayback(),
                    _ => (AudioStreamGeneratorPlayback)asp.GetStreamPlayback(),
                };
            }
        }
    }
}
