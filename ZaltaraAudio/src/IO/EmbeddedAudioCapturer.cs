/*
 * Captures microphone audio through the native AudioEngine. The engine calls CaptureCallback with
 * each period of input, which is copied (echo-cancelled when DSP is enabled) into a pooled short
 * array and queued. GetData, running on the base class's Run thread, blocks for the next array,
 * measures its level, Opus-encodes it into a rented packet buffer and returns the array to the
 * pool. Stop ends native capture and completes the queue, so a blocked GetData returns a zero
 * length.
 */
using System.Buffers;
using System.Runtime.InteropServices;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Controllers;
using Zaltara.Client.Entities;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;
using System.Collections.Concurrent;

namespace Zaltara.Audio.IO;

unsafe class EmbeddedAudioCapturer: BaseAudioCapturer {

	/// <summary>
	/// Number of arrays preallocated for the pool; GetData lets the pool grow to twice this before
	/// it starts dropping returned arrays.
	/// </summary>
	private const int POOL_CAPACITY = 8;

	private readonly ILogger                                        log;
	private readonly BlockingCollection<short[]>                    pcmQueue = new ();
	private readonly ConcurrentQueue<short[]>                       bufferPool;
	private readonly int                                            bufferSize;
	/// <summary>
	/// Kept in fields so the delegates handed to native code stay alive as long as the capturer
	/// does.
	/// </summary>
	private readonly AudioEngine.CaptureCallback                    captureCallbackRef;
	private readonly AudioEngine.NotificationCallback               notificationCallbackRef;
	
	private DspAudioManager Dsp => (DspAudioManager) manager;



	public EmbeddedAudioCapturer(BaseAudioManager manager, Room room, bool isMuted): base(manager, room, isMuted) {

		log                      = ServiceProvider.GetLogger(this.GetType());
		// Samples per period across all channels, e.g. 960 frames * 2 channels = 1920 shorts.
		bufferSize               = periodSizeInFrames * manager.settings.NumChannels;
		bufferPool               = new ConcurrentQueue<short[]>();
		for (int i = 0; i < POOL_CAPACITY; i++) {
			bufferPool.Enqueue(new short[bufferSize]);
		}
		captureCallbackRef       = CaptureCallback;
		notificationCallbackRef  = NotificationCallback;
	}

	public override void Start() {
		if (!AudioEngine.CaptureStart((int) manager.config.SampleRate, manager.settings.NumChannels, (uint) periodSizeInFrames, captureCallbackRef, notificationCallbackRef)) {
			log.Error("Unable to start audio capture");
		}
	}

	public override void Stop() {
		base.Stop();
		AudioEngine.CaptureStop();
		pcmQueue.CompleteAdding();
		pcmQueue.Dispose();
	}

	/// <summary>
	/// Restarts only the native capture; the queue, the pool and the Run thread are kept.
	/// </summary>
	public void Restart() {
		AudioEngine.CaptureStop();
		Start();
	}

	public override (short, byte[]) GetData() {
		short[] pcmAudio = null;
		try {
			// Block until a PCM slice is available (signaled by CaptureCallback).
			pcmAudio = pcmQueue.Take();

			if (manager.config.MonitorOutLevel) {
				if (!streamInfo.IsMuted) {
					streamInfo.SetLevels(AudioUtility.MeasureLevel(pcmAudio, streamInfo.IsMono, manager.config.MonitoringMode));
				}
			}

			// Opus encoder input is a span over the int16 samples. Write encoded data into a pooled
			// packet buffer. The buffer is returned to the pool by the Run thread after use.
			var packetBuffer = RentPacketBuffer();
			var encodedPacketLen = encoder.Encode(pcmAudio.AsSpan(), periodSizeInFrames, packetBuffer, packetBuffer.Length);

			outgoingFrames?.Dispatch(pcmAudio);
			return ((short) encodedPacketLen, packetBuffer);
		}
		catch (InvalidOperationException) {
			// CompleteAdding() has been called: we are stopping.
			return (0, []);
		}
		finally {
			// Runs on both success and failure, so the PCM array goes back to the pool once it has
			// been encoded.
			if (pcmAudio != null && bufferPool.Count < POOL_CAPACITY * 2) {
				bufferPool.Enqueue(pcmAudio);
			}
		}
	}

	void CaptureCallback(void* device, void* pOutput, void* pInput, uint frameCount) {
		var pcmSize = (int) frameCount * manager.settings.NumChannels;
		// Falls back to a fresh array when the pool is empty or when the engine delivered a frame
		// count different from the period.
		if (!bufferPool.TryDequeue(out short[] pcmAudio) || pcmAudio.Length != pcmSize) {
			pcmAudio = new short[pcmSize];
		}
		
		if (manager.config.EnableDSP) {
			var clean = Dsp.CancelEcho(pInput, pcmSize);
			// BlockCopy counts bytes, hence two bytes per short.
			Buffer.BlockCopy(clean, 0, pcmAudio, 0, pcmSize * 2);
		}
		else {
			Marshal.Copy((IntPtr) pInput, pcmAudio, 0, pcmAudio.Length);
		}

		// Audio data ready (move to the Run loop thread)
		if (!pcmQueue.IsAddingCompleted) {
			// Ownership passes to GetData; once adding has been completed, the else branch returns
			// the array to the pool instead.
			pcmQueue.Add(pcmAudio);
		} else {
			bufferPool.Enqueue(pcmAudio);
		}
	}

	void NotificationCallback(int type) {
	}
}
