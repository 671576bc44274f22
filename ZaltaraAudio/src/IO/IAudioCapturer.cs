/*
 * Contract for an audio capture source that exposes its stream info and is started and stopped by
 * its owner.
 */
using Zaltara.Audio.Managers;
using Zaltara.Client.Entities;
using ISFSEvent = Zaltara.Client.Core.ApiEvent;
using Zaltara.Client.Requests;
using Zaltara.Client.Entities.Audio;

namespace Zaltara.Audio.IO
{
    internal interface IAudioCapturer
    {
        AudioStreamInfo StreamInfo { get; }

        void Start();
        void Stop();
    }
}
