/*
 * Routes a raw binary audio packet to playback. The first four bytes hold the streamer id, and
 * everything after them is the audio payload for that stream.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Client.Controllers.Audio
{
    internal class ResAudioStreamData : BaseResponseHandler 
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) {

            if (sollavo.BaseAudioManager != null)
            {
               
                ByteBuffer bb = ByteBuffer.Wrap(resp.RawContent);
                int streamerId = bb.GetInt32();

                // Remaining() is taken after the id is read, so the copy excludes it; a 100-byte
                // packet yields a 96-byte audio buffer.
                byte[] audioBuffer = new byte[bb.Remaining()];
                bb.Get(audioBuffer, 0, audioBuffer.Length);

                sollavo.BaseAudioManager.WritePlaybackStreamData(streamerId, audioBuffer);
            }
        }
    }
}
