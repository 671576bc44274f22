// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Audio;
using Zaltara.Client.Util;

namespace Zaltara.Server
{
    /// <summary>
    /// Voice streams (controller 3), when the settings enable audio: the audio settings, one
    /// stream per user in one of its rooms, the relay of its raw data to the room's other
    /// streamers, and the stream add/remove/mute pushes. Only streamers get pushes: a client
    /// plays remote streams only during its own streaming session.
    /// </summary>
    public sealed partial class GameServer
    {
        private const int AudioController = 3;
        private const int AudioStreamAdd = 1000;
        private const int AudioStreamRemove = 1001;
        private const int AudioStreamData = 1002;
        private const int AudioStreamMuteToggle = 1003;

        /// <summary>The streaming users: the room, sample rate, channel count and mute state of their stream.</summary>
        private readonly Dictionary<ZoneUser, (ZoneRoom Room, int SampleRate, int Channels, bool Muted)> audioStreams =
            new Dictionary<ZoneUser, (ZoneRoom Room, int SampleRate, int Channels, bool Muted)>();

        private void RegisterAudioHandlers()
        {
            On(AudioController, BaseRequest.InitAudio, OnInitAudio);
            On(AudioController, BaseRequest.StartAudioStream, OnStartAudioStream);
            On(AudioController, BaseRequest.StopAudioStream, (s, f) => EndAudioStream(s.User, null));
            On(AudioController, BaseRequest.AudioStreamData, OnAudioStreamData);
            On(AudioController, BaseRequest.ToggleAudioStreamMute, OnToggleAudioStreamMute);
        }

        /// <summary>
        /// The settings the add-on reads (Util/AudioSettings.cs): 20 ms Opus chunks, two per
        /// packet; "oat"/"ost" are member names of Concentus' OpusApplication/OpusSignal; the delay
        /// thresholds (ms) and the playback speed-up (%) used above the upper one.
        /// </summary>
        private void OnInitAudio(Session s, Frame f)
        {
            if (!Settings.AudioEnabled)
                return;

            ISFSObject settings = SOLLAVOObject.NewInstance();
            settings.PutInt("csm", 20);
            settings.PutInt("cpt", 2);
            settings.PutInt("oec", 5);
            settings.PutString("oat", "OPUS_APPLICATION_VOIP");
            settings.PutString("ost", "OPUS_SIGNAL_VOICE");
            settings.PutInt("br", 32000);
            settings.PutInt("dut", 200);
            settings.PutInt("dlt", 80);
            settings.PutInt("ps", 10);

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOObject(InitAudioRequest.KEY_AUDIO_SETTINGS, settings);
            Reply(s, f, BaseRequest.InitAudio, o, AudioController);
        }

        /// <summary>
        /// Answers with the streams already in the room and tells their streamers of the new one.
        /// A room the user is not in gets no answer.
        /// </summary>
        private void OnStartAudioStream(Session s, Frame f)
        {
            ZoneRoom room = Zone.RoomById(f.Params.GetInt(StartAudioStreamRequest.KEY_ROOM_ID) ?? -1);

            if (!Settings.AudioEnabled || room == null || !room.Users.Contains(s.User))
                return;

            EndAudioStream(s.User, null);
            bool muted = f.Params.GetBool(StartAudioStreamRequest.KEY_MUTED) == true;
            audioStreams[s.User] = (room, f.Params.GetInt(StartAudioStreamRequest.KEY_SAMPLE_RATE) ?? 48000,
                f.Params.GetInt(StartAudioStreamRequest.KEY_CHANNELS) ?? 1, muted);

            ISFSArray list = SOLLAVOArray.NewInstance();

            foreach (ZoneUser other in OtherStreamers(s.User, room))
                list.AddSOLLAVOArray(AudioInfo(other));

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(StartAudioStreamRequest.KEY_ROOM_ID, room.Id);
            o.PutBool(StartAudioStreamRequest.KEY_MUTED, muted);
            o.PutSOLLAVOArray(StartAudioStreamRequest.KEY_AUDIO_INFO_LIST, list);
            Reply(s, f, BaseRequest.StartAudioStream, o, AudioController);

            ISFSObject add = SOLLAVOObject.NewInstance();
            add.PutSOLLAVOArray(StartAudioStreamRequest.KEY_AUDIO_INFO, AudioInfo(s.User));

            foreach (ZoneUser other in OtherStreamers(s.User, room))
                other.Send(AudioController, AudioStreamAdd, add);

            Log(s.User.Name + " streams audio in " + room.Name);
        }

        /// <summary>
        /// One stream as the client's consumer reads it (IBaseAudioManager.StartPlaybackStream):
        /// room id, streamer (user) id, sample rate, channels (byte), muted.
        /// </summary>
        private ISFSArray AudioInfo(ZoneUser user)
        {
            var stream = audioStreams[user];
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(stream.Room.Id);
            a.AddInt(user.Id);
            a.AddInt(stream.SampleRate);
            a.AddByte((byte)stream.Channels);
            a.AddBool(stream.Muted);
            return a;
        }

        private IEnumerable<ZoneUser> OtherStreamers(ZoneUser user, ZoneRoom room)
        {
            return audioStreams.Where(e => e.Key != user && e.Value.Room == room).Select(e => e.Key).ToList();
        }

        /// <summary>Relays the chunks as the raw push the player reads: [streamer id i32 BE][chunks].</summary>
        private void OnAudioStreamData(Session s, Frame f)
        {
            if (f.Raw == null || !audioStreams.TryGetValue(s.User, out var stream))
                return;

            ByteBuffer buff = new ByteBuffer(f.Raw.Length + 4);
            buff.PutInt32(s.User.Id);
            buff.Put(f.Raw);
            byte[] data = buff.Array();

            foreach (ZoneUser other in OtherStreamers(s.User, stream.Room))
                other.Session?.SendRaw(AudioController, AudioStreamData, data);
        }

        private void OnToggleAudioStreamMute(Session s, Frame f)
        {
            if (!audioStreams.TryGetValue(s.User, out var stream))
                return;

            stream.Muted = !stream.Muted;
            audioStreams[s.User] = stream;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(ToggleMuteAudioStreamRequest.KEY_STREAMER_ID, s.User.Id);
            o.PutBool(ToggleMuteAudioStreamRequest.KEY_MUTED, stream.Muted);

            foreach (ZoneUser other in OtherStreamers(s.User, stream.Room))
                other.Send(AudioController, AudioStreamMuteToggle, o);
        }

        /// <summary>
        /// Ends the user's stream (only if it is in the room given, when one is given: a user
        /// leaving that room or the zone); the room's other streamers get the remove push.
        /// </summary>
        private void EndAudioStream(ZoneUser user, ZoneRoom room)
        {
            if (user == null || !audioStreams.TryGetValue(user, out var stream) || (room != null && stream.Room != room))
                return;

            audioStreams.Remove(user);
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(StopAudioStreamRequest.KEY_STREAMER_ID, user.Id);

            foreach (ZoneUser other in OtherStreamers(user, stream.Room))
                other.Send(AudioController, AudioStreamRemove, o);
        }
    }
}
