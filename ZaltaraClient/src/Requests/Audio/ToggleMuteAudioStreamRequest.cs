/*
 * Request that flips the mute state of the running audio capture. Validate applies the same checks
 * as stopping a stream: server support, an initialized audio manager and an active stream. Execute
 * toggles capture muting on the local audio manager and writes no payload fields itself.
 */
using System.Collections.Generic;
using Zaltara.Client.Controllers;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Audio
{
    public class ToggleMuteAudioStreamRequest : BaseRequest
    {
        internal static readonly string KEY_STREAMER_ID = "si";
        internal static readonly string KEY_MUTED = "m";

        public ToggleMuteAudioStreamRequest() : base(BaseRequest.ToggleAudioStreamMute)
        {
            targetController = AudioController.CONTROLLER_ID;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new List<string>();

            if (!sollavo.IsAudioStreamingEnabled)
                errors.Add("Audio streaming not enabled on the server side");
            else
            {
                if (sollavo.BaseAudioManager == null)
                    errors.Add("Audio Streaming System is not initialized; please send an InitAudioRequest first");

                if (sollavo.BaseAudioManager != null && !sollavo.BaseAudioManager.IsStreaming())
                    errors.Add("No audio streaming currently in progress");
            }
            
            if (errors.Count > 0)
                throw new SOLLAVOValidationException("ToggleMuteAudioStream request error", errors);
        }

        /// <summary>
        /// Depends on Validate having run first, because BaseAudioManager is used here without a
        /// null check.
        /// </summary>
        internal override void Execute(ElneRen sollavo)
        {
            sollavo.BaseAudioManager.ToggleCaptureMuted();
        }
    }
}
