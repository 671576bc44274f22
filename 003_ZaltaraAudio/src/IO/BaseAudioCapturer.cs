/*
 * Captures encoded audio on its own thread and sends it to the server in batches. Subclasses
 * supply GetData, which returns an Opus packet and its length, or length 0 when nothing is ready.
 * Run, started from the constructor, groups ChunksPerTransmission packets into one raw
 * AudioStreamData request, sent over UDP when it is connected and over TCP otherwise. Subclasses
 * rent packet buffers from the shared ArrayPool, and Run returns them once their bytes are copied
 * or dropped. Stop only raises the exit flag; the loop then frees any queued buffers and
 * dispatches STREAM_STOP.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Threading;
using Concentus;
using Concentus.Enums;
using Zaltara.Audio.Managers;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Controllers;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Audio.IO
{
    internal abstract class BaseAudioCapturer : IAudioCapturer
    {
        /// <summary>
        /// Largest packet Opus produces for one frame, used as the rent size so any encoded chunk
        /// fits.
        /// </summary>
        private const int OPUS_MAX_PACKET_SIZE = 1275;

        private readonly ILogger log;

        protected readonly BaseAudioManager manager;

        protected readonly AudioStreamInfo streamInfo;
        protected readonly IOpusEncoder encoder;

        protected readonly int periodSizeInFrames;

        /// <summary>
        /// Stop sets this on the caller's thread and the capture thread reads it, hence volatile.
        /// </summary>
        private volatile bool exit = false;

        protected readonly OutgoingFrameDispatcher outgoingFrames;
        /// <summary>
        /// Encoded chunks waiting to fill a batch; only the capture thread touches this queue.
        /// </summary>
        private readonly Queue<(short, byte[])> chunksToTransmit = new Queue<(short, byte[])>();

        public BaseAudioCapturer(BaseAudioManager manager, Room room, bool isMuted)
        {
            log = ServiceProvider.GetLogger(GetType());

            this.manager = manager;
            AudioSettings settings = manager.settings;
            AudioCfg config = manager.config;

            streamInfo = new AudioStreamInfo(room, manager.sollavo.MySelf, (int) config.SampleRate, settings.NumChannels, settings.ChunkSizeMillis, isMuted);
            if (!manager.sollavo.IsUdpConnected)
            {
                // A drop of TCP packets or disconnection is possible 
                log.Warn("UDP not initialized: audio streaming usage not recommended");
            }

            // Create Opus encoder
            this.encoder = OpusCodecFactory.CreateEncoder((int) config.SampleRate, settings.NumChannels, settings.OpusApplicationType);
            encoder.Bitrate = settings.Bitrate;
            encoder.SignalType = settings.OpusSignalType;
            encoder.Complexity = settings.OpusEncoderComplexity;

            // Frames per chunk: 48000 Hz with 20 ms chunks gives 48000 * 20 / 1000 = 960 frames;
            // multiplying by the channel count gives interleaved samples.
            this.periodSizeInFrames = (int) config.SampleRate * settings.ChunkSizeMillis / 1000;
            // The dispatcher exists only when ExposeOutgoingFrames is set, which is why subclasses
            // call it through outgoingFrames?.
            if (config.ExposeOutgoingFrames)
            {
                outgoingFrames = new OutgoingFrameDispatcher(manager, streamInfo, periodSizeInFrames * settings.NumChannels);
            }

            // The capture loop starts as soon as the capturer is built, independently of Start.
            new Thread(Run).Start();
        }

        public AudioStreamInfo StreamInfo => streamInfo;

        public abstract void Start();

        public virtual void Stop()
        {
            exit = true;
        }

        public abstract (short, byte[]) GetData();

        private void Run()
        {
            while (!exit)
            {
                (short, byte[]) capturedAudioData = GetData();
                // Length 0 means no chunk was produced; the 5 ms sleep keeps the loop from
                // spinning.
                if (capturedAudioData.Item1 == 0)
                {
                    Thread.Sleep(5);
                    continue; // microphone buffer still not ready
                }

                // While muted, pending chunks are dropped and their buffers returned, so unmuting
                // starts a fresh batch, and the levels report silence.
                if (streamInfo.IsMuted)
                {
                    while (chunksToTransmit.Count > 0) ReturnPacketBuffer(chunksToTransmit.Dequeue().Item2);
                    streamInfo.SetLevels((double.NegativeInfinity, double.NegativeInfinity));
                }
                else
                {
                    chunksToTransmit.Enqueue(capturedAudioData);
                    if (chunksToTransmit.Count >= manager.settings.ChunksPerTransmission)
                    {
                        // Each chunk is written as an Int16 length followed by its bytes: chunks
                        // of 60, 58 and 61 bytes give 2+60+2+58+2+61 = 185 bytes, the layout that
                        // BaseAudioPlayer.ProcessData reads back.
                        ByteBuffer streamData = new ByteBuffer();

                        for (int i = 0; i < manager.settings.ChunksPerTransmission; i++)
                        {
                            (short, byte[]) chunk = chunksToTransmit.Dequeue();
                            short chunkLength = chunk.Item1;
                            byte[] chunkData = chunk.Item2;

                            streamData.PutInt16(chunkLength);
                            streamData.Put(chunkData, 0, chunkLength);
                            // The bytes are already copied into streamData, so the pooled buffer
                            // can go back now.
                            ReturnPacketBuffer(chunkData);
                        }

                        // Once Stop has been called no request is sent, even if a batch has just
                        // filled.
                        if (!exit)
                        {
                            IRequest request = new Request(AudioController.CONTROLLER_ID, BaseRequest.AudioStreamData)
                            {
                                IsRaw = true,
                                Transport = manager.sollavo.IsUdpConnected ? TransportType.UDP : TransportType.TCP,
                                Content = streamData.Array()
                            };
                            manager.sollavo.BitSwarm.Send(request);
                        }
                    }
                }

                // Statistics update on every cycle that produced a chunk, muted or not; TotalMs
                // adds the wall time between such cycles.
                streamInfo.Cycles++;
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                streamInfo.TotalMs += now - streamInfo.LastMs;
                streamInfo.LastMs = now;
                streamInfo.TotalBytes += capturedAudioData.Item1; // chunk length doesn't include the length short
            }

            while (chunksToTransmit.Count > 0) ReturnPacketBuffer(chunksToTransmit.Dequeue().Item2);
            
            var arguments = new Dictionary<string, object>()
            {
                { EventParam.MyAudioStream, streamInfo }
            };
            // Listeners learn the local stream ended only after every queued buffer has gone back
            // to the pool.
            manager.sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.STREAM_STOP, arguments));
        }

        protected byte[] RentPacketBuffer()
		{
            return ArrayPool<byte>.Shared.Rent(OPUS_MAX_PACKET_SIZE);
        }

        protected void ReturnPacketBuffer(byte[] buf)
		{
            ArrayPool<byte>.Shared.Return(buf);
        }
	}
}
