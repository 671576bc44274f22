/*
 * Feeds the capture loop from a Unity microphone. On the main thread, through the dispatcher, the
 * microphone records into a one-second looping clip. Each frame, the samples added since the last
 * read position are converted to Int16, matched to the configured channel count and queued in
 * micData. On the capture thread, GetData takes one chunk of samples from that queue, may run echo
 * cancellation, measures levels and Opus-encodes the chunk. If the queue grows past four chunks,
 * it is trimmed and the echo state reset, which keeps latency bounded.
 */
using System;
using System.Collections.Concurrent;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Entities;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using UnityEngine;

namespace Zaltara.Audio.IO
{
    internal class UnityAudioCapturer : BaseAudioCapturer
    {
        private readonly ILogger log;

        private readonly UnityMainThreadDispatcher mainThreadDispatcher;
        private string deviceName;

        private AudioClip micAudioClip;
        /// <summary>
        /// Read position in the clip, in the units Microphone.GetPosition returns; reset whenever a
        /// new clip starts.
        /// </summary>
        private int lastClipPos = 0;
        /// <summary>
        /// The main thread enqueues into this queue and the capture thread dequeues from it.
        /// </summary>
        private readonly ConcurrentQueue<short> micData = new ConcurrentQueue<short>();

        /// <summary>
        /// Reused chunk buffer, allocated on first use; with DSP enabled it is replaced by the
        /// array CancelEcho returns.
        /// </summary>
        private short[] outPcm;

        private DspAudioManager Dsp => (DspAudioManager) manager;

        public UnityAudioCapturer(BaseAudioManager manager, Room room, string deviceName, bool isMuted, UnityMainThreadDispatcher mainThreadDispatcher) : base(manager, room, isMuted)
        {
            log = ServiceProvider.GetLogger(GetType());
            this.deviceName = deviceName;
            this.mainThreadDispatcher = mainThreadDispatcher;
        }

        public void SetInputDevice(string deviceName)
        {
            // Unlike Start and Stop, this stops and starts the microphone directly on the caller's
            // thread instead of through the dispatcher.
            DeferredStop();
            this.deviceName = deviceName;
            DeferredStart();
        }

        public override void Start()
        {
            // RunOnce actions run before loop actions in each Update, so the clip exists before
            // the reader's first pass.
            mainThreadDispatcher.RunOnce(DeferredStart);

			// This will run continuously until the AudioCapturer is closed (when disconnected)
			mainThreadDispatcher.RunInLoop(DeferredReadMicData);
		}

        private void DeferredStart()
        {
            // (1s: overlapping / circular mode)
            micAudioClip = Microphone.Start(deviceName, true, 1, (int)manager.config.SampleRate);
            // A new clip is read from its start.
            lastClipPos = 0;
        }

        public override void Stop()
        {
            base.Stop();
            // The reader leaves the loop at once, so no read runs after the queued DeferredStop
            // ends the microphone.
            mainThreadDispatcher.RemoveFromLoop(DeferredReadMicData);
            mainThreadDispatcher.RunOnce(DeferredStop);
        }
        
        private void DeferredStop()
        {
            Microphone.End(deviceName);
        }

        private void DeferredReadMicData()
        {
            if (Microphone.IsRecording(deviceName) && micAudioClip != null)
            {
                // Process BUFFER content: unity generates values as floats: we need to normalize the values: range [-1,1] => [-32767,32767] (Int16 range)
                int micCaptPos = Microphone.GetPosition(deviceName);
                if (micCaptPos > 0)
                {
                    // number of samples as floats
                    int clipBufLen = micAudioClip.samples * micAudioClip.channels;
                    int floatSamplesToRead;
                    if (micCaptPos >= lastClipPos)
                    {
                        floatSamplesToRead = micCaptPos - lastClipPos;
                    }
                    else // loop
                    {
                        // Wrap-around: with a 48000-sample mono clip, a last position of 47000 and
                        // a current one of 500, 1000 + 500 = 1500 samples are read.
                        floatSamplesToRead = clipBufLen - lastClipPos + micCaptPos;
                    }

                    if (floatSamplesToRead > 0)
                    {
                        float[] floats = new float[floatSamplesToRead];
                        if (micCaptPos >= lastClipPos)
                        {
                            micAudioClip.GetData(floats, lastClipPos);
                        }
                        else // below: loop
                        {
                            // The whole clip is read, then the tail from lastClipPos and the head
                            // up to micCaptPos are joined in that order.
                            float[] tmpData = new float[clipBufLen];
                            micAudioClip.GetData(tmpData, 0);
                            int sampToWriteP1 = clipBufLen - lastClipPos;
                            // part described by lastClipPos; Array.Copy and not Buffer.BlockCopy: Unity 5.6 doesn't support it
                            Array.Copy(tmpData, lastClipPos, floats, 0, sampToWriteP1); 
                            Array.Copy(tmpData, 0, floats, sampToWriteP1, micCaptPos);
                        }

                        // Each float in [-1, 1] is scaled by 32767 into Int16. With more
                        // configured channels than the clip has, each sample is queued twice; with
                        // fewer, only even-index samples are kept.
                        for (int i = 0; i < floats.Length; i++)
                        {
                            // [-1,1] => [-32767,32767] (Int16 range)
                            short s = (short) (floats[i] * Int16.MaxValue);

                            // if channel counts don't match:
                            // - handling input devices to support mono and downmixer for further streams
                            // - Clipped mic toggle mono stream to stereo if delivery was requested to stereo
                            if (manager.settings.NumChannels == micAudioClip.channels)
                            {
                                micData.Enqueue(s);
                            }
                            else if (manager.settings.NumChannels > micAudioClip.channels)
                            {
                                micData.Enqueue(s);
                                micData.Enqueue(s);
                            }
                            else
                            {
                                // this unity clip is unlikely ever to be accessed with a stereo instance, but who knows :)
                                if (i % 2 == 0) micData.Enqueue(s);
                            }
                        }

                        // The next read resumes where this one ended.
                        lastClipPos = micCaptPos;
                    }
                }
            }
        }

        public override unsafe (short, byte[]) GetData()
        {
            // Processing the synchronisation process between mic and echo buffer
            int availableFrames = micData.Count / manager.settings.NumChannels;
            // Backlog guard: with 960-frame chunks, more than 3840 queued frames causes a trim
            // down to 960 frames, and the echo canceller's state is reset.
            if (availableFrames > periodSizeInFrames * 4)
            {
                while (micData.Count / manager.settings.NumChannels > periodSizeInFrames)
                {
                    micData.TryDequeue(out short _);
                }
                Dsp.audioProcessing.ResetEchoState();
                if (log.IsDebugEnabled) log.Warn("Capture backlog detected, AEC reset");
            }
            
            // With less than one chunk queued, GetData returns length 0, and the capture loop
            // sleeps and retries.
            if (availableFrames >= periodSizeInFrames)
            {
                // Audio processing (Echo Cancellation), pull from micData queue, even when AEC is disabled
                if (outPcm == null) outPcm = new short[periodSizeInFrames * manager.settings.NumChannels];

                // Takes one chunk of interleaved samples from the front of the queue.
                for (int i = 0; i < outPcm.Length; i++)
                {
                    if (micData.TryDequeue(out short mic))
                    {
                        outPcm[i] = mic;
                    }
                }

                if (manager.config.EnableDSP)
                {
                    // The array is pinned for the native pointer; the array CancelEcho returns
                    // becomes the chunk buffer from here on.
                    fixed (short* pOutput = outPcm)
                    {
                        outPcm = Dsp.CancelEcho(pOutput, outPcm.Length);
                    }
                }

				if (manager.config.MonitorOutLevel && !streamInfo.IsMuted)
                {
                    streamInfo.SetLevels(AudioUtility.MeasureLevel(outPcm, streamInfo.IsMono, manager.config.MonitoringMode));
                }

                // Audio encoding
                byte[] chunk = RentPacketBuffer();
                // Encodes periodSizeInFrames frames into the rented buffer; BaseAudioCapturer.Run
                // returns that buffer to the pool.
                int chunkLength = encoder.Encode(outPcm, periodSizeInFrames, chunk, chunk.Length);
                // Outgoing-frame listeners receive the same PCM that was encoded.
                outgoingFrames?.Dispatch(outPcm);

                return ((short) chunkLength, chunk);
            }

            return ((0, Array.Empty<byte>()));
        }
    }
}
