/*
 * Completes audio setup. The settings object from the reply configures the audio manager, and only
 * after that call is the INIT audio event raised to listeners.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Requests.Audio;

namespace Zaltara.Client.Controllers.Audio
{
    internal class ResInitAudio : BaseResponseHandler {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            var resObj = resp.Content.GetSOLLAVOObject(InitAudioRequest.KEY_AUDIO_SETTINGS);

            sollavo.SetupAudioManager(resObj);

            sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.INIT));
        }
    }
}
