/*
 * Request that asks the audio controller to set up audio streaming. It only checks client state
 * and adds no payload fields of its own.
 */
using System.Collections.Generic;
using Zaltara.Client.Controllers;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Audio
{
    public class InitAudioRequest : BaseRequest
    {
        internal static readonly string KEY_AUDIO_SETTINGS = "as";

        public InitAudioRequest() : base(BaseRequest.InitAudio)
        {
            this.targetController = AudioController.CONTROLLER_ID;
        }

        /// <summary>
        /// Gathers every failed check before throwing, so a single exception can report both that
        /// streaming is off on the server and that an audio manager already exists.
        /// </summary>
        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new List<string>();

            if (!sollavo.IsAudioStreamingEnabled)
                errors.Add("Audio streaming not enabled on the server side");

            if (sollavo.BaseAudioManager != null)
                errors.Add("Audio Streaming System already initialized");

            if (errors.Count > 0)
                throw new SOLLAVOValidationException("InitAudio request error", errors);
        }

        internal override void Execute(ElneRen sollavo)
        {
            // Nothing to do here...
        }
    }
}
