/*
 * Turns captured 16-bit PCM into OUTGOING_FRAME events for listeners. Dispatch returns early when
 * the stream is muted or nobody listens. Otherwise it rents a pooled frame filled with the PCM,
 * sized from the frame duration and bufferSize. When the pool has no frame left, the frame is
 * discarded and counted as dropped. Otherwise the event carries the stream info and the frame.
 */
using System;
using System.Collections.Generic;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Audio;
using ISFSEvent = Zaltara.Client.Core.ApiEvent;

namespace Zaltara.Audio.IO
{
    internal class OutgoingFrameDispatcher
    {
        private readonly BaseAudioManager manager;
        private readonly AudioStreamInfo streamInfo;

        private readonly AudioFramePool pool;

        internal OutgoingFrameDispatcher(BaseAudioManager manager, AudioStreamInfo streamInfo, int bufferSize) 
        {
            this.manager = manager;
            this.streamInfo = streamInfo;

            this.pool = new AudioFramePool(streamInfo.FrameDurationMs, bufferSize);
        }

        internal void Dispatch(ReadOnlySpan<short> pcm) 
        {
            if (streamInfo.IsMuted)
                return;

            // Checked before renting, so no pool frame is used when no listener would receive it.
            if (!manager.sollavo.HasEventListener(SOLLAVOAudioEvent.OUTGOING_FRAME))
                return;

            // Get a filled AudioFrame from the pool
            var frame = pool.Rent(pcm, streamInfo.Cycles);

            // If none is available, the system is overloaded!
            if (frame == null)
            {
                // Simply discard the frame and carry on!
                streamInfo.IncrementDroppedFrames();
                return;
            }

            var parameters = new Dictionary<string, object>
            {
                { EventParam.MyAudioStream, streamInfo },
                { EventParam.AudioFrame, frame }
            };

            manager.sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.OUTGOING_FRAME, parameters, true));
        }
    }
}
