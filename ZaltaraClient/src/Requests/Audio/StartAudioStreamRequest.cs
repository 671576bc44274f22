/*
 * Request that starts streaming captured audio into a room. Validate checks server support, that
 * the audio manager is initialized, that the scene object is set, that capture permission is
 * granted and that no stream is already running, and it replaces a missing room with the last
 * joined room. Execute then writes the room id, sample rate, capture channel count and mute flag
 * into the request payload. Validate must run before Execute, because Execute uses the room and
 * the audio manager without null checks.
 */
using System;
using System.Collections.Generic;
using Zaltara.Client.Controllers;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Audio
{
    public class StartAudioStreamRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM_ID = "r";
        internal static readonly string KEY_SAMPLE_RATE = "sr";
        internal static readonly string KEY_CHANNELS = "ch";
        internal static readonly string KEY_MUTED = "m";
        internal static readonly string KEY_AUDIO_INFO_LIST = "ail";
        internal static readonly string KEY_AUDIO_INFO = "ai";

        /// <summary>
        /// Not readonly, because Validate may fill it in from LastJoinedRoom when the constructor
        /// received null.
        /// </summary>
        private Room room;
        private readonly bool isMuted;

        public StartAudioStreamRequest(Room room = null, bool isMuted = false) : base(BaseRequest.StartAudioStream)
        {
            this.targetController = AudioController.CONTROLLER_ID;
            this.room = room;
            this.isMuted = isMuted;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new List<string>();

            // When the server has streaming off, every other check is skipped, so the error list
            // holds only this message.
            if (!sollavo.IsAudioStreamingEnabled)
                errors.Add("Audio streaming not enabled on the server side");
            else
            {
                if (sollavo.BaseAudioManager == null)
                    errors.Add("Audio Streaming System is not initialized; please send an InitAudioRequest first");

                // Each check after the null test repeats the null guard, so all applicable errors
                // are collected instead of an exception being thrown at the first one.
                if (sollavo.BaseAudioManager != null && !sollavo.BaseAudioManager.IsSceneObjectSet())
                    errors.Add("Scene object required by the Audio Streaming System is not set");

                if (sollavo.AudioManager != null && !sollavo.AudioManager.HasUserPermission)
                    errors.Add("User permission to access the audio capture device not granted; call AudioManager.RequestUserPermission before starting an audio stream");

                if (sollavo.BaseAudioManager != null && sollavo.BaseAudioManager.IsStreaming())
                    errors.Add("Audio streaming already in progress; stop previous stream before starting a new one");

                // For example, new StartAudioStreamRequest() after joining a room targets that
                // room, and with no joined room it fails with "A valid Room must be provided".
                if (room == null)
                {
                    if (sollavo.LastJoinedRoom != null)
                        room = sollavo.LastJoinedRoom;
                    else
                        errors.Add("A valid Room must be provided");
                }

                if (room != null && !sollavo.GetJoinedRooms().Contains(room))
                    errors.Add("You are not joined in the target Room: " + room);

                if (room != null && !room.IsAudioStreamingAllowed)
                    errors.Add("Audio streaming not allowed in the target Room: " + room);
            }

            if (errors.Count > 0)
                throw new SOLLAVOValidationException("StartAudioStream request error", errors);
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutInt(KEY_ROOM_ID, room.Id);
            sfso.PutInt(KEY_SAMPLE_RATE, (int)sollavo.Config.Audio.SampleRate);
            sfso.PutInt(KEY_CHANNELS, sollavo.BaseAudioManager.GetCaptureChannels());
            sfso.PutBool(KEY_MUTED, isMuted);
        }
    }
}
