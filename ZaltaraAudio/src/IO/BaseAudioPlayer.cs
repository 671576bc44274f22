/*
 * Base for the receiving side of a remote user's stream. ProcessData splits a network packet into
 * its length-prefixed Opus chunks, updates stats and hands each chunk to the subclass's PushData.
 * Helpers give subclasses a delay estimate from the count of queued samples, a pitch decision
 * based on that delay, and Opus loss concealment for gaps. Every decoder use made here is guarded
 * by decoderLock.
 */
using Concentus;
using Concentus.Structs;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO;

abstract class BaseAudioPlayer: IAudioPlayer {

	private readonly   ILogger     log;

	protected readonly BaseAudioManager         manager;
	protected volatile PlaybackStatus           status;
	protected readonly AudioStreamInfo          streamInfo;
	protected readonly IOpusDecoder             decoder;
	protected readonly object                   decoderLock;
	protected readonly int                      periodSizeInFrames;

	abstract public void Start();

	abstract public void Stop();

	abstract public void PushData(byte[] data);



	public BaseAudioPlayer(
		BaseAudioManager manager,
		Room room, User user, 
		int sampleRate, int channels, 
		bool isMuted) {

		log                  = ServiceProvider.GetLogger(this.GetType());
		this.manager         = manager;
		streamInfo           = new AudioStreamInfo(room, user, sampleRate, channels, manager.settings.ChunkSizeMillis, isMuted);
		// Opus decoder
		decoder              = OpusCodecFactory.CreateDecoder(sampleRate, channels);
		decoderLock          = new object();
		periodSizeInFrames   = sampleRate * manager.settings.ChunkSizeMillis / 1000;
	}

	public AudioStreamInfo StreamInfo => streamInfo;

	public void ProcessData(byte[] data) {

		var byteBuf = new ByteBuffer(data);
		var offset = 0;

		for (var i = 0; i < manager.settings.ChunksPerTransmission; i++) {
			// Each chunk needs a 2-byte size header. A packet that is too short stops processing,
			// but chunks already pushed stay pushed.
			if (data.Length - offset < sizeof(short)) {
				log.Warn($"Audio packet too short: expected {manager.settings.ChunksPerTransmission} chunks, got {i}");
				return;
			}
			var encodedSize = byteBuf.GetInt16();
			offset += sizeof(short);
			// Rejects negative sizes and sizes that run past the end of the data, so Get never
			// reads beyond the packet.
			if (encodedSize < 0 || encodedSize > data.Length - offset) {
				log.Warn($"Invalid audio chunk size in packet: {encodedSize} (remaining bytes: {data.Length - offset})");
				return;
			}
			offset += encodedSize;
			var outputBytes = new byte[encodedSize];
			byteBuf.Get(outputBytes);

			// Stats
			streamInfo.Cycles++;
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			streamInfo.TotalMs += now - streamInfo.LastMs;
			streamInfo.LastMs = now;
			streamInfo.TotalBytes += outputBytes.Length;

			PushData(outputBytes);
		}
	}

	virtual public void ToggleMute(bool isMuted) {
		streamInfo.IsMuted = isMuted;
		// Resetting the decoder on mute drops its state, so decoding after unmute starts fresh.
		if (isMuted) lock (decoderLock) decoder.ResetState();
	}



	protected int MeasureDelay(int remainingSamples) {
		var shortsInChannel = (float) remainingSamples / streamInfo.Channels;
		// Converts queued samples to milliseconds: 9600 shorts on 2 channels is 4800 frames, which
		// at 48000 Hz is 0.1 s, or 100 ms. Math.Round returns a double, so the division is not
		// truncated.
		var delay = (int) (Math.Round(shortsInChannel) / streamInfo.SampleRate * 1000);
		streamInfo.SetDelay(delay);
		return delay;
	}

	/// <summary>
	/// Returns a new pitch value, or -1 for no change. It switches to PitchShiftingValue when the
	/// pitch is at base and the delay is above the upper threshold. It returns 0 once a raised
	/// pitch has brought the delay to or below the lower threshold. The gap between the two
	/// thresholds stops it from toggling on every call.
	/// </summary>
	protected int ShiftPitch(int delay, float basePitchValue, float currentPitchValue) {
		var settings = manager.settings;
		if (settings.DelaySettings != null) {
			if (currentPitchValue == basePitchValue && delay > settings.DelaySettings.DelayUpperThreshold) {
				if (log.IsDebugEnabled) log.Info($"Audio delay exceeded upper threshold (current value: {delay} ms); activating pitch shifting");
				return settings.DelaySettings.PitchShiftingValue;
			}
	        
			if (currentPitchValue > basePitchValue && delay <= settings.DelaySettings.DelayLowerThreshold) {
				if (log.IsDebugEnabled) log.Info($"Audio delay returned below lower threshold (current value: {delay} ms); deactivating pitch shifting");
				return 0;
			}
		}
		return -1;
	}

	protected int InterpolateMissingFrames(short[] pcmAudio, int numFrames) {
		lock (decoderLock) {
			// Decoding with no packet makes Opus synthesize numFrames of concealment audio from
			// its previous state.
			return decoder.Decode(null, pcmAudio, numFrames, false);
		}
	}

	protected int InterpolateMissingFrames(float[] pcmAudio, int numFrames) {
		lock (decoderLock) {
			return decoder.Decode(null, pcmAudio, numFrames, false);
		}
	}
}
