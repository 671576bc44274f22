/*
 * Publishes each outgoing PCM chunk as an OUTGOING_FRAME event. The chunk goes into a frame rented
 * from an AudioFramePool, tagged with the stream's cycle count.
 */
using System;
using System.Collections.Generic;
using Zaltara.Audio.Managers;
using Zaltara.Audio.Util;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Audio;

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

		// Will exit immediately if the recipient of the event isn't registered to SOLLAVOAudioEvent.OUTGOING_FRAME
		internal void Dispatch(ReadOnlySpan<short> pcm)
		{
			// Muted streams and streams with no listeners return before renting, so no frame is
			// used.
			if (streamInfo.IsMuted)
			{
				return;
			}

			if (!manager.sollavo.HasEventListener(SOLLAVOAudioEvent.OUTGOING_FRAME))
			{
				return;
			}

			AudioFrame frame = pool.Rent(pcm, streamInfo.Cycles);
			// A null frame means the pool had none to give; the drop is counted on the stream and
			// no event is sent.
			if (frame == null)
			{
				streamInfo.IncrementDroppedFrames();
				return;
			}

			var args = new Dictionary<string, object>()
			{
				{ EventParam.MyAudioStream, streamInfo },
				{ EventParam.AudioFrame, frame },
			};
			manager.sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.OUTGOING_FRAME, args, true));
		}
	}
}
