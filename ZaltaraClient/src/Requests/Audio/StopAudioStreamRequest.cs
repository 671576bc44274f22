/*
 * Request that ends the current audio stream. Validate requires server support, an initialized
 * audio manager and an active stream, and Execute then stops the local streaming session.
 */
using System.Collections.Generic;
using Zaltara.Client.Controllers;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Audio
{
    public class StopAudioStreamRequest : BaseRequest
    {
        internal static readonly string KEY_STREAMER_ID = "si";

        public StopAudioStreamRequest() : base(BaseRequest.StopAudioStream)
        {
            this.targetController = AudioController.CONTROLLER_ID;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new List<string>();

            // The initialization and streaming checks run only when the server has streaming
            // enabled.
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
                throw new SOLLAVOValidationException("StopAudioStream request error", errors);
        }

        internal override void Execute(ElneRen sollavo)
        {
                // Stops the session locally and writes no payload fields, so this method never
                // writes the streamer id key.
                sollavo.BaseAudioManager.StopStreamingSession();
        }
    }
}
