/*
 * Handles a server message announcing a new audio stream. When an audio manager exists, it reads a
 * five-element info array and starts local playback for that streamer.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests.Audio;

namespace Zaltara.Client.Controllers.Audio
{
    internal class ResAudioStreamAdd : BaseResponseHandler {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject resObj = resp.Content;

            if (sollavo.BaseAudioManager != null)
            {

                ISFSArray audioInfo = resObj.GetSOLLAVOArray(StartAudioStreamRequest.KEY_AUDIO_INFO);

                int streamerId = audioInfo.GetInt(0);
                int ssrc = audioInfo.GetInt(1);
                int codecId = audioInfo.GetInt(2);
                // The channel count travels as a byte and is widened to int. Positions 0 to 4
                // follow the same layout that ResStartAudioStream reads for each active stream.
                int channels = audioInfo.GetByte(3);
                bool muted = audioInfo.GetBool(4);

                sollavo.BaseAudioManager.StartPlaybackStream(streamerId, ssrc, codecId, channels, muted);
            }
        }
    }
}
