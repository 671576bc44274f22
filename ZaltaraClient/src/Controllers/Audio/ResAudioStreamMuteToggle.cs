/*
 * Applies a mute change for one remote stream, passing the streamer id and flag from the message
 * to the audio manager when one has been set up.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests.Audio;

namespace Zaltara.Client.Controllers.Audio
{
    internal class ResAudioStreamMuteToggle : BaseResponseHandler 
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            ISFSObject resObj = resp.Content;

            if (sollavo.BaseAudioManager != null)
            {
                // GetInt and GetBool return nullable values here, and .Value throws when a value
                // is empty.
                int streamerId = resObj.GetInt(ToggleMuteAudioStreamRequest.KEY_STREAMER_ID).Value;
                bool muted = resObj.GetBool(ToggleMuteAudioStreamRequest.KEY_MUTED).Value;

                sollavo.BaseAudioManager.SetPlaybackMuted(streamerId, muted);
            }
        }
    }
}
