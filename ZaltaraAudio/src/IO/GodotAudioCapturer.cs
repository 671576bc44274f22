using Concentus;
using Godot;
using Zaltara.Audio.Embedded;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Entities;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO;

/// <summary>
/// Capturer that reads the microphone through a muted Godot bus with a capture effect, then
/// resamples, cancels echo and encodes.
/// </summary>
unsafe class GodotAudioCapturer: BaseAudioCapturer {

	private const string         BUS_NAME = "MicCapture";
	
	private readonly ILogger log;
	private readonly Node utilityNode;
	private AudioEffectCapture captureEffect;
	private AudioStreamMicrophone asm;
	private AudioStreamPlayer asp;
	private readonly Resampler resampler;
	private short[] outPcm;
	private short[] resampledOutPcm;
	
	private DspAudioManager Dsp => (DspAudioManager) manager;



	public GodotAudioCapturer(BaseAudioManager manager, Room room, bool isMuted, Node utilityNode): base(manager, room, isMuted) {
		log = ServiceProvider.GetLogger(this.GetType());
		this.utilityNode = utilityNode;
		// Input rate starts equal to the output rate; GetData updates it from Godot's mix rate,
		// enabling resampling only when they differ.
		resampler   = new Resampler(
			(int) manager.settings.AudioFormat,
			manager.settings.NumChannels,
			(int) manager.config.SampleRate, // whatever the device sample rate is, we want the capture
			(int) manager.config.SampleRate  // to resample the NetAudioCapture to the configured rate
		);
	}

	public override void Start() {
		// Godot's audio server is not thread-safe: bus additions must happen on the main thread.
		Callable.From(DeferredStart).CallDeferred();
	}

	private void DeferredStart() {
		// Add a new audio bus at the end
		AudioServer.AddBus();
		AudioServer.SetBusName(AudioServer.BusCount - 1, BUS_NAME);
		// Muting the bus keeps the microphone from being heard locally while the capture effect
		// still receives it.
		AudioServer.SetBusMute(AudioServer.GetBusIndex(BUS_NAME), true);
		if (log.IsDebugEnabled) log.Debug($"Audio bus added: {BUS_NAME}");

		// Add audio capture effect to the end of the chain
		captureEffect = new AudioEffectCapture();
		AudioServer.AddBusEffect(AudioServer.GetBusIndex(BUS_NAME), captureEffect);

		// Microphone input stream
		asm = new AudioStreamMicrophone();

		// Assign the Microphone stream to an AudioStreamPlayer node
		asp = new AudioStreamPlayer {
			Bus = BUS_NAME,
			Stream = asm
		};
		utilityNode.AddChild(asp);

		// Start listening to the microphone's input...
		asp?.Play();
	}

	/// <summary>
	/// base.Stop ends the Run loop; the Godot node and bus are removed later on the main thread.
	/// </summary>
	public override void Stop() {
		base.Stop();
		resampler?.Destroy();

		// Tear the Godot nodes/bus down on the main thread as well.
		Callable.From(DeferredStop).CallDeferred();
	}

	private void DeferredStop() {
		asp?.Stop();
		utilityNode.RemoveChild(asp);
		asp?.QueueFree();
		AudioServer.RemoveBus(AudioServer.GetBusIndex(BUS_NAME));
	}

	public override (short, byte[]) GetData() {

		// Check if the device sample rate has changed
		if (resampler != null && resampler.UpdateSampleRateIn((int) AudioServer.GetMixRate())) {
			// Reset the echo state in case we got audio inbetween.
			Dsp.audioProcessing.ResetEchoState();
			if (log.IsDebugEnabled) {
				if (resampler.IsEnabled) {
					log.Info($"Expected capture sample rate: {resampler.SampleRateOut} Hz; actual: {resampler.SampleRateIn} Hz - resampling enabled");
				} else {
					log.Info($"Capture sample rate matches expected value ({resampler.SampleRateOut} Hz) - resampling disabled");
				}
			}
		}

		try {
			var useResampler = resampler?.IsEnabled ?? false;
			// With resampling, read enough device frames to yield exactly one chunk at the
			// configured rate.
			var bufferSize = useResampler ? (int) resampler.InputFramesNeeded((ulong) periodSizeInFrames) : periodSizeInFrames;

			// Backlog catchup: if the capture buffer has accumulated four or more chunks, drain it down below two so the
			// mic is delivered in real time.
			// See: https://forum.godotengine.org/t/low-level-streamed-microphone-audio-sounds-choppy-robotic/138408
			// https://github.com/godotengine/godot/issues/102988
			if (captureEffect != null && captureEffect.CanGetBuffer(bufferSize * 4)) {
				while (captureEffect.CanGetBuffer(bufferSize * 2)) {
					captureEffect.GetBuffer(bufferSize);
				}
				Dsp.audioProcessing.ResetEchoState();
				if (log.IsDebugEnabled) {
					log.Warn($"Capture backlog detected, AEC reset");
				}
			} 

			// We need more data to proceed
			if (captureEffect == null || !captureEffect.CanGetBuffer(bufferSize)) {
				return (0, []);
			}

			// **1. Extract from Godot
			var floats = captureEffect.GetBuffer(bufferSize);
			var outPcmSize = floats.Length * manager.settings.NumChannels;
			if (outPcm == null || outPcm.Length != outPcmSize) {
				outPcm = new short[outPcmSize];
			}

			var idx = 0;
			foreach (var frame in floats) {
				outPcm[idx++] = AudioUtility.Float2Short(frame.X);
				// Godot frames are always stereo; with one channel only the left value is kept.
				if (manager.settings.NumChannels > 1) outPcm[idx++] = AudioUtility.Float2Short(frame.Y);
			}

			// **2. Make capture resampling if need be
			if (useResampler) {
				var resampledPcmSize = periodSizeInFrames * manager.settings.NumChannels;
				if (resampledOutPcm == null || resampledOutPcm.Length != resampledPcmSize) {
					resampledOutPcm = new short[resampledPcmSize];
				}
				fixed (short* srcPtr = outPcm, destPtr = resampledOutPcm) {
					resampler.ProcessFrames(srcPtr, (ulong) bufferSize, destPtr, (ulong) periodSizeInFrames);
				}
				// outPcm now aliases resampledOutPcm; the size check above reallocates it on the
				// next call when the sizes differ.
				outPcm = resampledOutPcm;
			}

			// **3. Apply echo cancellation if requested
			if (manager.config.EnableDSP) {
				fixed (short* ptr = outPcm) {
					outPcm = Dsp.CancelEcho(ptr, outPcm.Length);
				}
			}

			// **4. Measure
			if (manager.config.MonitorOutLevel) {
				if (!streamInfo.IsMuted) {
					streamInfo.SetLevels(AudioUtility.MeasureLevel(outPcm, streamInfo.IsMono, manager.config.MonitoringMode));
				}
			}

			// **5. Opus encoding. Write encoded frame into a pooled packet buffer. The buffer is returned to the
			// pool after use by the Run thread.
			var packetBuffer = RentPacketBuffer();
			// Encoder input must be exactly periodSizeInFrames per channel, which the resampling
			// step guarantees.
			var encodedPacketLen = encoder.Encode(outPcm, periodSizeInFrames, packetBuffer, packetBuffer.Length);

			outgoingFrames?.Dispatch(outPcm);
			return ((short) encodedPacketLen, packetBuffer);


		} catch (ObjectDisposedException e) {
			log.Exception(LogLevel.DEBUG, e);
		}
		return (0, []);
	}
}
