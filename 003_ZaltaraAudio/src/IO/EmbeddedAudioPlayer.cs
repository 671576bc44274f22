/*
 * Plays a remote user's Opus stream through the native AudioEngine. PushData decodes each received
 * chunk and appends its interleaved samples to a sample queue. The engine's playback callback
 * drains that queue and fills gaps with Opus concealment when that is enabled, or with silence. It
 * then measures the remaining backlog as a delay and may change the playback speed. Stop sets the
 * status first, so any callback that still arrives returns no frames.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Entities;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO
{
	internal class EmbeddedAudioPlayer : BaseAudioPlayer
	{
		private readonly ILogger log;

		/// <summary>
		/// Holds single interleaved samples; PushData writes them and the playback callback reads
		/// them.
		/// </summary>
		private readonly ConcurrentQueue<short> pcmQueue;
		private readonly short[] outputPcm;
		private readonly short[] opusTempBuffer;

		/// <summary>
		/// Kept in a field so the delegate handed to native code stays alive as long as the player.
		/// </summary>
		private readonly AudioEngine.PlaybackCallback playbackCallbackRef;
		private AudioEngine.AudioDataSource dataSource;

		public unsafe EmbeddedAudioPlayer(BaseAudioManager manager, Room room, User user, int sampleRate, int channels, bool isMuted) : base(manager, room, user, sampleRate, channels, isMuted)
		{
			log = ServiceProvider.GetLogger(GetType());

			this.pcmQueue = new ConcurrentQueue<short>();
			this.outputPcm = new short[periodSizeInFrames * streamInfo.Channels];
			// Scratch target for concealment output, allocated once.
			this.opusTempBuffer = new short[4096];
			this.playbackCallbackRef = PlaybackCallback;
		}

		public override void Start()
		{
			ExecuteStart(true);
		}

		public override void Stop()
		{
			status = PlaybackStatus.STOP;

			if (dataSource != null)
			{
				AudioEngine.PlaybackStop(dataSource);
			}
		}

		public override void PushData(byte[] outputBytes)
		{
			// Nothing is queued while muted: the playback callback drains nothing then.
			if (streamInfo.IsMuted)
			{
				return;
			}

			lock (decoderLock)
			{
				decoder.Decode(outputBytes, outputPcm, periodSizeInFrames);
			}

			for (int i = 0; i < outputPcm.Length; i++)
			{
				pcmQueue.Enqueue(outputPcm[i]);
			}
		}

		public override void ToggleMute(bool isMuted)
		{
			base.ToggleMute(isMuted);
			if (isMuted)
			{
				pcmQueue.Clear();
			}
		}

		public void Restart()
		{
			if (dataSource != null)
			{
				AudioEngine.PlaybackStop(dataSource);
			}

			ExecuteStart(false);
		}

		private unsafe void ExecuteStart(bool doSignalStart) // open && restart
		{
			status = PlaybackStatus.RUN;
			dataSource = AudioEngine.PlaybackStart(streamInfo.SampleRate, streamInfo.Channels, manager.settings.AudioFormat, playbackCallbackRef);
			// Only the first start notifies the manager; Restart reopens playback without
			// signalling again.
			if (doSignalStart) manager.OnPlaybackStart(StreamInfo);
		}

		private unsafe ulong PlaybackCallback(void* pFramesOut, ulong framesToRead, void* pUserData)
		{
			int samples = (int) framesToRead * StreamInfo.Channels;

			int queueSizeBeforeExec = pcmQueue.Count;
			bool interpolateEnabled = manager.config.UseOpusInterpolation;

			if (status == PlaybackStatus.STOP)
			{
				// Playback stopping
				return 0;
			}

			int sampleCount = samples;
			// A fresh buffer starts zeroed, so any part left unfilled, or all of it while muted,
			// plays as silence.
			short[] buffer = new short[samples];
			int framesForOpus = 0;
			try
			{
				if (!streamInfo.IsMuted)
				{
					// Playback started, reading first samples from the PCM queue

					if (queueSizeBeforeExec < samples)
					{
						if (interpolateEnabled)
						{
							// Not enough queued samples: interpolate the missing ones with Opus
							int samplesDrained = DrainQueue(buffer);
							int missingSamples = buffer.Length - samplesDrained;
							int missingFrames = missingSamples / streamInfo.Channels;
							// Concealment is asked for in whole chunks: with 2 channels, 960-frame
							// chunks, 2048 samples requested and 1500 queued, 548 samples are
							// missing, or 274 frames, rounded up to 960; only the first 548
							// concealed samples are copied.
							if (missingFrames % periodSizeInFrames != 0)
							{
								// VoIP (Concentus) accepts only a full number of Opus packets. In case we're behind, we're summing it up :)
								framesForOpus = periodSizeInFrames * (missingFrames / periodSizeInFrames + 1);
							}
							else
							{
								// Requested samples match exactly the number of Opus frames we need to interpolate
								framesForOpus = missingFrames;
							}

							if (log.IsDebugEnabled) log.Debug($"Drained: {samplesDrained}, Missing: {missingFrames}, Opus Frames: {framesForOpus}");
							InterpolateMissingFrames(opusTempBuffer, framesForOpus); // status quo behaviour (interpolation)

							// Copy the missing samples from Opus interpolation to the buffer
							Array.Copy(opusTempBuffer, 0, buffer, samplesDrained, missingFrames * streamInfo.Channels);

							sampleCount = samplesDrained + (missingFrames * streamInfo.Channels);
						}
						else if (queueSizeBeforeExec > 0)
						{
							// Interpolation disabled
							sampleCount = DrainQueue(buffer);
						}

						// else do nothing
					}
					else
					{
						sampleCount = DrainQueue(buffer);
					}
				}
			}
			catch (Exception ex)
			{
				log.Warn($"Error in playback loop: {ex.ToString()} -- FramesToRead: {framesToRead}, Opus frames: {framesForOpus} ");
			}

			// Only sampleCount samples reach the engine; with interpolation off and a partly
			// filled queue this is less than requested.
			Marshal.Copy(buffer, 0, new IntPtr(pFramesOut), sampleCount);

			if (manager.config.MonitorInLevel)
			{
				StreamInfo.SetLevels(AudioUtility.MeasureLevel(buffer, StreamInfo.IsMono, manager.config.MonitoringMode));
			}

			// Pitch shifting override
			if (dataSource != null)
			{
				// The delay reflects what is still queued after this callback; ShiftPitch compares
				// against a base of 0 and the current speed, and a result of -1 leaves the speed
				// unchanged.
				int delay = MeasureDelay(pcmQueue.Count);
				int pitchShiftingValue = ShiftPitch(delay, 0f, dataSource.speed);
				if (pitchShiftingValue > -1)
				{
					AudioEngine.SetPlaybackSpeed(dataSource, pitchShiftingValue);
				}
			}

			// The engine receives the number of frames actually written.
			return (ulong) (sampleCount / StreamInfo.Channels);
		}

		private int DrainQueue(short[] dest)
		{
			int i = 0;
			for (; i < dest.Length; i++)
			{
				if (!pcmQueue.TryDequeue(out short s))
				{
					// Stop as soon as the queue is empty
					break;
				}

				dest[i] = s;
			}
			// Returns the number of samples dequeued, which can be less than dest.Length.
			return i;
		}
	}
}
