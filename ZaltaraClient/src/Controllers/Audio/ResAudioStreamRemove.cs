/*
 * Stops local playback of one remote audio stream when the server reports it removed, using the
 * streamer id carried in the message.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests.Audio;

namespace Zaltara.Client.Controllers.Audio
{
    internal class ResAudioStreamRemove : BaseResponseHandler 
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject resObj = resp.Content;

            // Without an audio manager the message is dropped with no warning.
            if (sollavo.BaseAudioManager != null)
            {

                int streamerId = resObj.GetInt(StopAudioStreamRequest.KEY_STREAMER_ID).Value;

                sollavo.BaseAudioManager.StopPlaybackStream(streamerId);
            }

        }
    }
}
