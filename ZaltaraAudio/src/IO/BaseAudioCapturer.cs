/*
 * Runs the outgoing side of a voice stream. The constructor sets up an Opus encoder and stream
 * stats, then starts a thread that loops in Run and calls the subclass's GetData for one encoded
 * chunk at a time. Chunks are queued, and once ChunksPerTransmission of them are collected they
 * are packed as length-prefixed records into one raw request. That request goes over UDP when
 * connected and over TCP otherwise. Pooled packet buffers pass from GetData to Run, which returns
 * them to the pool after copying. Stop only sets a flag; the loop then releases any queued buffers
 * and dispatches a stream-stop event.
 */
using Concentus;
using Concentus.Structs;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Controllers;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO;

abstract class BaseAudioCapturer: IAudioCapturer {

	/// <summary>
	/// Upper bound for one Opus packet; every rented packet buffer is at least this large, so
	/// encoded lengths fit in the short returned by GetData.
	/// </summary>
	private const int                OPUS_MAX_PACKET_SIZE = 1275; // see https://datatracker.ietf.org/doc/html/rfc6716
	
	private readonly     ILogger     log;
	private volatile     bool        exit;
	protected readonly   BaseAudioManager       manager;
	protected readonly   AudioStreamInfo        streamInfo;
	protected readonly   IOpusEncoder           encoder;
	protected readonly   int                    periodSizeInFrames;
	protected readonly   OutgoingFrameDispatcher outgoingFrames;

	abstract public void Start();

	/// <summary>
	/// Returns the encoded length and a rented buffer holding the packet; a length of zero means no
	/// chunk is ready yet, and Run sleeps 5 ms before retrying.
	/// </summary>
	abstract public (short, byte[]) GetData();

	// Helpers for Opus packet buffer rental.
	protected byte[] RentPacketBuffer() {
		return System.Buffers.ArrayPool<byte>.Shared.Rent(OPUS_MAX_PACKET_SIZE);
	}

	protected void ReturnPacketBuffer(byte[] buf) {
		System.Buffers.ArrayPool<byte>.Shared.Return(buf);
	}



	public BaseAudioCapturer(BaseAudioManager manager, Room room, bool isMuted) {
		log = ServiceProvider.GetLogger(this.GetType());
		this.manager = manager;
		var settings = manager.settings;
		var config = manager.config;
		streamInfo = new AudioStreamInfo(
			room, manager.sollavo.MySelf,
			(int)config.SampleRate,
			settings.NumChannels,
			settings.ChunkSizeMillis,
			isMuted
		);
		if (!manager.sollavo.IsUdpConnected) {
			log.Warn("UDP not initialized: audio streaming usage not recommended");
		}

		// Opus encoder setup
		encoder = OpusCodecFactory.CreateEncoder((int) config.SampleRate, settings.NumChannels, settings.OpusApplicationType);
		encoder.Bitrate = settings.Bitrate;
		encoder.SignalType = settings.OpusSignalType;
		encoder.Complexity = settings.OpusEncoderComplexity;

		// Frames per chunk. Multiplying before dividing keeps the integer math exact: 48000 Hz *
		// 20 ms / 1000 = 960, whereas dividing 20 by 1000 first would give 0.
		periodSizeInFrames = (int) config.SampleRate * settings.ChunkSizeMillis / 1000;

		// Created only when configured; otherwise it stays null, which is why subclasses call it
		// with ?.
		if (config.ExposeOutgoingFrames) {
			outgoingFrames = new OutgoingFrameDispatcher(
				manager,
				streamInfo,
				periodSizeInFrames * settings.NumChannels
			);
		}
		
		// Start the capture and transmission loop
		new System.Threading.Thread(Run).Start();
	}

	public AudioStreamInfo StreamInfo => streamInfo;

	virtual public void Stop() {
		// Volatile so the Run thread sees the change, but the loop only checks it between
		// iterations, so a subclass whose GetData blocks must also unblock it.
		exit = true;
	}

	/// <summary>
	/// Only the Run thread reads or writes this queue, so it needs no locking.
	/// </summary>
	readonly Queue<(short, byte[])> chunksToTransmit = new();

	void Run() {
		while (!exit) {
			var (encodedBytes, packetBuffer) = GetData();

			if (encodedBytes == 0) {
				System.Threading.Thread.Sleep(5);
				continue;
			}

			// While muted, queued chunks are dropped so audio recorded before the mute is never
			// sent after unmuting.
			if (streamInfo.IsMuted) {

				// Discard any pending packets from before the mute (and return their buffers to the pool)
				while (chunksToTransmit.Count > 0) {
					ReturnPacketBuffer(chunksToTransmit.Dequeue().Item2);
				}

				// Reset level measurement when muted
				streamInfo.SetLevels((double.NegativeInfinity, double.NegativeInfinity));

			}
			else {

				chunksToTransmit.Enqueue((encodedBytes, packetBuffer));

				if (chunksToTransmit.Count >= manager.settings.ChunksPerTransmission) {
					// Each record is a 16-bit size followed by that many bytes. For example,
					// chunks of 80, 75 and 90 bytes give 2+80+2+75+2+90 = 251 bytes, the layout
					// ProcessData in the player parses back.
					var buf = new ByteBuffer();
					for (var i = 0; i < manager.settings.ChunksPerTransmission; i++) {
						var (size, chunk) = chunksToTransmit.Dequeue();
						buf.PutInt16(size);
						buf.Put(chunk, 0, size);
						// The chunk's bytes have been copied into buf; return the buffer to the pool.
						ReturnPacketBuffer(chunk);
					}

					// Skips the send if Stop was called while the batch was being built.
					if (!exit) {
						var request = new Request(AudioController.CONTROLLER_ID, BaseRequest.AudioStreamData) {
							IsRaw = true,
							Transport = manager.sollavo.IsUdpConnected ? TransportType.UDP : TransportType.TCP,
							Content = buf.Array()
						};
						manager.sollavo.BitSwarm.Send(request);
					}
				} // chunksToTransmit.Count >= manager.settings.ChunksPerTransmission
			} // !streamInfo.IsMuted

			// Stats
			streamInfo.Cycles++;
			// Stats are updated on every cycle that produced data, muted or not; TotalMs
			// accumulates the wall-clock time between cycles.
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			streamInfo.TotalMs += now - streamInfo.LastMs;
			streamInfo.LastMs = now;
			streamInfo.TotalBytes += encodedBytes;
		} // while (!exit)

		// Return any remaining queued packet buffers to the pool on shutdown
		while (chunksToTransmit.Count > 0) {
			ReturnPacketBuffer(chunksToTransmit.Dequeue().Item2);
		}

		// Send audio stream info
		var evtParams = new Dictionary<string, object> { { EventParam.MyAudioStream, streamInfo } };
		// Dispatched once, after the loop ends, carrying the final stream stats.
		manager.sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.STREAM_STOP, evtParams));
	}
}
