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
	internal class EmbeddedAudioCapturer : BaseAudioCapturer
	{
		private const int POOL_CAPACITY = 8;

		private readonly ILogger log;

		private readonly int bufferSize;
		private readonly BlockingCollection<short[]> pcmQueue = new BlockingCollection<short[]>();
		private readonly ConcurrentQueue<short[]> bufferPool = new ConcurrentQueue<short[]>();

		private readonly AudioEngine.CaptureCallback captureCallbackRef;
		private readonly AudioEngine.NotificationCallback notificationCallbackRef;

		private DspAudioManager Dsp => (DspAudioManager) manager;

		public unsafe EmbeddedAudioCapturer(BaseAudioManager manager, Room room, bool isMuted) : base(manager, room, isMuted)
		{
			log = ServiceProvider.GetLogger(GetType());

			// The sample count of one chunk across all channels; the pool buffers have this size.
			bufferSize = periodSizeInFrames * manager.settings.NumChannels;

			// Pre-populate pool to avoid early allocations
			for (int i = 0; i < POOL_CAPACITY; i++)
			{
				bufferPool.Enqueue(new short[bufferSize]);
			}

			// Keep delegates as fields to prevent garbage-collection (otherwise callbacks would be called on a deallocated address)
			captureCallbackRef = CaptureCallback;
			notificationCallbackRef = NotificationCallback;
		}

		public override void Start()
		{
			if (!AudioEngine.CaptureStart((int)manager.config.SampleRate, manager.settings.NumChannels, (uint)periodSizeInFrames, captureCallbackRef, notificationCallbackRef))
			{
				log.Error("Unable to start audio capture");
			}
		}

		public override void Stop()
		{
			base.Stop();
			AudioEngine.CaptureStop();
			// This wakes a GetData blocked in Take, which then throws InvalidOperationException
			// and returns a zero length; the loop ends because exit is already set.
			pcmQueue.CompleteAdding();
			pcmQueue.Dispose();
		}

		public void Restart()
		{
			AudioEngine.CaptureStop();
			Start();
		}

		public override unsafe (short, byte[]) GetData()
		{
			short[] buffer = null;
			try
			{
				// this is a blocking call; queue size will grow if encoding is too slow
				buffer = pcmQueue.Take();

				// The level is measured before encoding, on the PCM that is sent.
				if (manager.config.MonitorOutLevel && !streamInfo.IsMuted)
				{
					streamInfo.SetLevels(AudioUtility.MeasureLevel(buffer, streamInfo.IsMono, manager.config.MonitoringMode));
				}

				// Audio encoding
				byte[] chunk = RentPacketBuffer();
				// encoder.Encode returns the packet length in bytes, which is at most 1275 and so
				// fits in the short length header.
				int chunkLength = encoder.Encode(buffer, periodSizeInFrames, chunk, chunk.Length);
				outgoingFrames?.Dispatch(buffer);
				return (((short)chunkLength, chunk));
			}
			catch (InvalidOperationException)
			{
				// when pcmQueue is emptied and adding is completed (connection closed)
				return ((0, Array.Empty<byte>()));
			}
			finally
			{
				// Return previous buffer to the pool
				if (buffer != null && bufferPool.Count < POOL_CAPACITY * 2)
					bufferPool.Enqueue(buffer);
			}
		}

		/// <summary>
		/// This runs on the engine's real-time thread, so it avoids blocking; a buffer is allocated
		/// only when the pool is empty or the frame count differs from the chunk size.
		/// </summary>
		private unsafe void CaptureCallback(void* device, void* pOutput, void* pInput, uint frameCount)
		{
			int sampleCount = (int) frameCount * manager.settings.NumChannels;

			if (!bufferPool.TryDequeue(out short[] buffer) || buffer.Length != sampleCount)
			{
				buffer = new short[sampleCount];
			}

			// This section will be called by the audio engine regularly, in a real-time thread; it cannot be suspended
#pragma warning disable SOLLAVO0012
			if (manager.config.EnableDSP)
			{
				// sampleCount * 2 is the byte count for 16-bit samples.
				Buffer.BlockCopy(Dsp.CancelEcho(pInput, sampleCount), 0, buffer, 0, sampleCount * 2);
			}
			else
			{
				Marshal.Copy(new IntPtr(pInput), buffer, 0, buffer.Length);
			}

			// After Stop() the buffer is recycled instead of added; Add on a completed collection
			// would throw.
			if (!pcmQueue.IsAddingCompleted)
			{
				pcmQueue.Add(buffer);
			}
			else
			{
				bufferPool.Enqueue(buffer);
			}
#pragma warning restore SOLLAVO0012
		}

		private void NotificationCallback(int type)
		{
		}
	}
}
