using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Concentus.Structs;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Entities;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO;

/// <summary>
/// Player driven by the native engine's pull callback, fed by a queue of decoded interleaved
/// samples.
/// </summary>
unsafe class EmbeddedAudioPlayer: BaseAudioPlayer {

	private readonly   ILogger                              log;
	private readonly   ConcurrentQueue<short>               pcmQueue;
	private readonly   short[]                              outputPcm;
	private readonly   short[]                              opusTempBuffer;
	private readonly   AudioEngine.PlaybackCallback         playbackCallbackRef;
	private            AudioEngine.AudioDataSource          dataSource;



	public EmbeddedAudioPlayer(BaseAudioManager manager, Room room, User user, int sampleRate, int channels, bool isMuted)
		: base(manager, room, user, sampleRate, channels, isMuted) {

		log                  = ServiceProvider.GetLogger(GetType());
		pcmQueue             = new ConcurrentQueue<short>();
		outputPcm            = new short[periodSizeInFrames * streamInfo.Channels];
		// Scratch space for concealment output; the requested frame count times channels must fit
		// in it.
		opusTempBuffer       = new short[4096];
		playbackCallbackRef  = PlaybackCallback;
	}

	public override void Start() {
		ExecuteStart(doSignalStart: true);
	}

	public override void Stop() {
		status = PlaybackStatus.STOP;
		if (dataSource != null) AudioEngine.PlaybackStop(dataSource);
	}

	public override void PushData(byte[] outputBytes) {

		// Nothing is queued while muted: the playback callback drains nothing then.
		if (streamInfo.IsMuted) return;

		// Opus decoding
		lock (decoderLock) {
			// Each chunk must decode to exactly periodSizeInFrames; outputPcm is reused, so
			// samples are copied into the queue before the next call.
			decoder.Decode(outputBytes, outputPcm, periodSizeInFrames);
		}
		
		for (var i = 0; i < outputPcm.Length; i++) {
			pcmQueue.Enqueue(outputPcm[i]);
		}
	}

	public override void ToggleMute(bool isMuted) {
		base.ToggleMute(isMuted);
		if (isMuted) {
			pcmQueue.Clear();
		}
	}

	public void Restart() {
		if (dataSource != null) AudioEngine.PlaybackStop(dataSource);
		ExecuteStart(doSignalStart: false);
	}


	void ExecuteStart(bool doSignalStart) {

		// The playback callback also runs while muted: in that case it writes silence to the device.
		status = PlaybackStatus.RUN;

		dataSource = AudioEngine.PlaybackStart(streamInfo.SampleRate, streamInfo.Channels, manager.settings.AudioFormat, playbackCallbackRef, null);

		// Signal playback start (only on the first start, not on restart).
		if (doSignalStart) manager.OnPlaybackStart(StreamInfo, null);
	}


	ulong PlaybackCallback(void* pFramesOut, ulong framesToRead, void* pUserData) {

		var samplesToRead = (int) framesToRead * StreamInfo.Channels;
		var availablePcmShorts = pcmQueue.Count;
		var interpolateEnabled = manager.config.UseOpusInterpolation;

		// After Stop the callback reports zero frames.
		if (status == PlaybackStatus.STOP) return 0;

		int actualBufferSize = samplesToRead;
		// Starts zeroed, so a muted stream or an underrun without interpolation still writes
		// silence to the device.
		var pcmBufferArray = new short[samplesToRead];
		int opusFrames = 0;
		try {

			if (!streamInfo.IsMuted) {

				// Drain the decoded PCM queue into the device buffer.
				if (availablePcmShorts < samplesToRead) {
					if (interpolateEnabled) {

						// How many chunks are missing? Compute in whole chunks from the PCM shortfall.
						int drained = DrainQueue(pcmBufferArray);
						var missingShorts = pcmBufferArray.Length - drained;
						int missingFrames = missingShorts / streamInfo.Channels;
						// Opus conceals in whole chunks, so the shortfall is rounded up, e.g. 300
						// missing frames with 960-frame chunks become 960; only the 300 needed are
						// copied.
						if (missingFrames % periodSizeInFrames != 0) {
							opusFrames = periodSizeInFrames * (missingFrames / periodSizeInFrames + 1);
						}
						else {
							opusFrames = missingFrames;
						}
						if (log.IsDebugEnabled) log.Debug($"Drained: {drained}, Missing: {missingFrames}, Opus Frames: {opusFrames}");

						// Interpolation
						InterpolateMissingFrames(opusTempBuffer, opusFrames);

						// Copy to the output, adding a buffer
						Array.Copy(opusTempBuffer, 0, pcmBufferArray, drained, missingFrames * streamInfo.Channels);
						actualBufferSize = drained + missingFrames * streamInfo.Channels;

					}
					else {
						// With no interpolation a partial drain is played and the rest stays
						// silent.
						if (availablePcmShorts > 0) {
							actualBufferSize = DrainQueue(pcmBufferArray);
						}
						// no else - avoid pops by allowing temporary out of sync senders
					}
				}
				else {
					actualBufferSize = DrainQueue(pcmBufferArray);
				}
			}

		} catch (Exception e) {
			// avoid breaking the audio thread in case of interruptions or decoding errors (test connection failure in internet cafè)
			log.Warn($"Error in playback loop: {e} -- FramesToRead: {framesToRead}, Opus frames: {opusFrames} ");
		}


		// Only actualBufferSize samples are written, and the returned frame count matches it.
		Marshal.Copy(pcmBufferArray, 0, (IntPtr) pFramesOut, actualBufferSize);
		// data is now copied in pOutput

		if (manager.config.MonitorInLevel) {
			StreamInfo.SetLevels(AudioUtility.MeasureLevel(pcmBufferArray, StreamInfo.IsMono, manager.config.MonitoringMode));
		}

		// Data shifting expects dataSource to be valid.
		if (dataSource != null) {
			// Delay comes from what is still queued after this period was taken out.
			var delay = MeasureDelay(pcmQueue.Count);
			var pitchValue = ShiftPitch(delay, 0, dataSource.speed);
			if (pitchValue > -1) {
				AudioEngine.SetPlaybackSpeed(dataSource, pitchValue);
			}
		}

		return (ulong) (actualBufferSize / StreamInfo.Channels);
	}


	// Drains queued PCM shorts into dest, returning how many shorts were written (never throws).
	int DrainQueue(short[] dest) {

		int i = 0;
		for (; i < dest.Length; i++) {
			if (!pcmQueue.TryDequeue(out short sample)) {
				// Queue underrun
				break;
			}
			dest[i] = sample;
		}
		return i;
	}

}
