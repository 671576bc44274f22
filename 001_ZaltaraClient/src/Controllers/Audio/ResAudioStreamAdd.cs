using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests.Audio;

namespace Zaltara.Client.Controllers.Audio
{
    /// <summary>
    /// Starts playback of one new remote audio stream, and does nothing until audio has been set
    /// up.
    /// </summary>
    internal class ResAudioStreamAdd : BaseResponseHandler {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject resObj = resp.Content;

            if (sollavo.BaseAudioManager != null)
            {

                ISFSArray aii = resObj.GetSOLLAVOArray(StartAudioStreamRequest.KEY_AUDIO_INFO);

                // Fields are read by position: streamer id, ssrc, codec id, channel count, muted
                // flag.
                int streamerId = aii.GetInt(0);
                int ssrc = (int)aii.GetInt(1);
                int codecId = (int)aii.GetInt(2);
                int channels = aii.GetByte(3);
                bool muted = aii.GetBool(4);

                sollavo.BaseAudioManager.StartPlaybackStream(streamerId, ssrc, codecId, channels, muted);
            }
        }
    }
}
