/*
 * Base for playing one remote user's stream. ProcessData splits a received batch into Opus chunks,
 * updates the stream statistics and passes each chunk to the subclass's PushData. The class holds
 * the Opus decoder behind decoderLock, because decoding and loss concealment can run on different
 * threads. It also has helpers that turn the number of queued samples into a delay and decide
 * whether pitch shifting should switch on or off.
 */
using System;
using Concentus;
using Zaltara.Audio.Managers;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO
{
	internal abstract class BaseAudioPlayer : IAudioPlayer
	{
		private readonly ILogger log;

		protected readonly BaseAudioManager manager;
		protected volatile PlaybackStatus status = PlaybackStatus.RUN;

		protected readonly AudioStreamInfo streamInfo;
		protected readonly IOpusDecoder decoder;
		protected readonly object decoderLock;
		
		protected readonly int periodSizeInFrames;

		public BaseAudioPlayer(BaseAudioManager manager, Room room, User user, int sampleRate, int channels, bool isMuted)
		{
			log = ServiceProvider.GetLogger(GetType());

			this.manager = manager;

			streamInfo = new AudioStreamInfo(room, user, sampleRate, channels, manager.settings.ChunkSizeMillis, isMuted);
			this.decoder = OpusCodecFactory.CreateDecoder(sampleRate, channels);
			this.decoderLock = new object();

			this.periodSizeInFrames = sampleRate * manager.settings.ChunkSizeMillis / 1000;
		}

		public AudioStreamInfo StreamInfo => streamInfo;

		public void ProcessData(byte[] data)
		{
			ByteBuffer buf = new ByteBuffer(data);
			// remaining counts the unread bytes so that a truncated packet stops the parsing
			// instead of reading past its end; at most ChunksPerTransmission chunks are read.
			int remaining = data.Length;
			for (int i = 0; i < manager.settings.ChunksPerTransmission; i++)
			{
				if (remaining < sizeof(short))
				{
					break;
				}

				short chunkLength = buf.GetInt16();
				remaining -= sizeof(short);
				// A negative length, or one longer than what is left, ends the parsing; chunks
				// already handed to PushData stay played.
				if (chunkLength < 0 || chunkLength > remaining)
				{
					break;
				}

				byte[] chunk = new byte[chunkLength];
				buf.Get(chunk);
				remaining -= chunkLength;

				streamInfo.Cycles++;
				long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				streamInfo.TotalMs += now - streamInfo.LastMs;
				streamInfo.LastMs = now;
				streamInfo.TotalBytes += chunk.Length; // the length short isn't counted
				PushData(chunk);
			}
		}

		public abstract void Start();

		public abstract void Stop();

		public abstract void PushData(byte[] data);

		public virtual void ToggleMute(bool isMuted)
		{
			streamInfo.IsMuted = isMuted;
			if (isMuted)
			{
				// Resetting the decoder on mute keeps state from before the mute out of later
				// decoding and concealment.
				lock (decoderLock)
				{
					decoder.ResetState();
				}
			}
		}

		protected int MeasureDelay(int remainingSamples)
		{
			// Samples become frames, then milliseconds: 9600 queued samples with 2 channels at
			// 48000 Hz give 4800 / 48000 * 1000 = 100 ms.
			int delay = (int)(Math.Round((float)remainingSamples / streamInfo.Channels) / streamInfo.SampleRate * 1000d);
			streamInfo.SetDelay(delay);
			return delay;
		}

		/// <summary>
		/// Returns the pitch value to apply, 0 to switch shifting off, or -1 for no change.
		/// Shifting starts only from the base value and above DelayUpperThreshold, and stops only
		/// at or below DelayLowerThreshold, so a delay between the two thresholds keeps the current
		/// state.
		/// </summary>
		protected int ShiftPitch(int delay, float basePitchValue, float currentPitchValue)
		{
			// Checking if pitch shifting needs to be enabled or disabled
			AudioSettings settings = manager.settings;
			if (settings.DelaySettings != null)
			{
				if (currentPitchValue == basePitchValue && delay > settings.DelaySettings.DelayUpperThreshold)
				{
					if (log.IsDebugEnabled) log.Info($"Audio delay exceeded upper threshold (current value: {delay} ms); activating pitch shifting");
					return settings.DelaySettings.PitchShiftingValue;
				}
				else if (currentPitchValue > basePitchValue && delay <= settings.DelaySettings.DelayLowerThreshold)
				{
					if (log.IsDebugEnabled) log.Info($"Audio delay returned below lower threshold (current value: {delay} ms); deactivating pitch shifting");
					return 0; // deactivate pitch shifting, no harmonization required anymore
				}
			}

			return -1;
		}

		protected int InterpolateMissingFrames(short[] pcmAudio, int numFrames)
		{
			// Decoding with no packet makes Opus synthesize numFrames of concealment audio from
			// its last state.
			lock (decoderLock)
			{
				// Interpolate missing frames saved in the Opus decoder
				return decoder.Decode(null, pcmAudio, numFrames, false);
			}
		}

		protected int InterpolateMissingFrames(float[] pcmAudio, int numFrames)
		{
			lock (decoderLock)
			{
				// Interpolate missing frames saved in the Opus decoder
				return decoder.Decode(null, pcmAudio, numFrames, false);
			}
		}
	}
}
