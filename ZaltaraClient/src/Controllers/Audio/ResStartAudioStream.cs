/*
 * Handles the reply to a start-streaming request. It first confirms the target room is still
 * joined, then opens a streaming session for that room with the requested mute state. It then
 * starts playback for each stream already active there. Each entry in the info list is a
 * five-element array with the same layout used by ResAudioStreamAdd.
 */
using System;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests.Audio;

namespace Zaltara.Client.Controllers.Audio
{
    internal class ResStartAudioStream : BaseResponseHandler {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            ISFSObject resObj = resp.Content;

            if (sollavo.BaseAudioManager != null)
            {

                int roomId = resObj.GetInt(StartAudioStreamRequest.KEY_ROOM_ID).Value;

                // --- find the room where we want to start streaming ---
                var room = sollavo.RoomManager.GetRoomById(roomId);

                // Abort if the client left the room in the meantime
                if (room == null || !sollavo.GetJoinedRooms().Contains(room))
                {
                    log.Warn("Room where to start streaming audio not joined anymore; aborting stream start");
                    // Returning here skips both the session and the playback streams, so no audio
                    // state changes for a room that has already been left.
                    return;
                }

                bool muted = resObj.GetBool(StartAudioStreamRequest.KEY_MUTED).Value;

                // --- Start a streaming session ---
                sollavo.BaseAudioManager.StartStreamingSession(roomId, muted);


                // --- Start streaming list of all active streams --- 
                var aiList = resObj.GetSOLLAVOArray(StartAudioStreamRequest.KEY_AUDIO_INFO_LIST);

                // An empty list still leaves the session open; it only means no playback streams
                // are started.
                for (int i = 0; i < aiList.Size(); i++)
                {

                    ISFSArray audioInfo = aiList.GetSOLLAVOArray(i);

                    int streamerId = audioInfo.GetInt(0);
                    int ssrc = audioInfo.GetInt(1);
                    int codecId = audioInfo.GetInt(2);
                    int streamChannels = audioInfo.GetByte(3);
                    // The per-stream mute flag is separate from the session's own muted value read
                    // above.
                    bool streamMuted = audioInfo.GetBool(4);

                    sollavo.BaseAudioManager.StartPlaybackStream(streamerId, ssrc, codecId, streamChannels, streamMuted);
                }
            }
        }
    }
}
