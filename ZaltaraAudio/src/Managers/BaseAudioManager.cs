/*
 * Runs the shared audio session logic: one outgoing capturer for the local user, plus a dictionary
 * of incoming players keyed by remote user id. Concrete subclasses supply the device properties
 * and the CreateCapturer and CreatePlayer factories. StartStreamingSession builds and starts the
 * capturer and dispatches STREAM_START. StartPlaybackStream adds one player per remote user,
 * WritePlaybackStreamData routes received bytes to that player, and StopPlaybackStream removes it
 * and dispatches STREAM_REMOVE. StopStreamingSession clears the capturer and stops every player.
 * ResetEchoState is a hook that runs at session start and stop, and again when the first player is
 * added.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zaltara.Audio.IO;
using Zaltara.Audio.Util;
using Zaltara.Client;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers.Audio;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Audio.Managers
{
    internal abstract class BaseAudioManager : IAudioManager, IBaseAudioManager
    {
        private readonly ApiVersion version = new ApiVersion(1, 1, 0);

        private readonly ILogger log;
        /// <summary>
        /// Source of the room manager, the local user, the client config and event dispatch used
        /// throughout this class.
        /// </summary>
        internal readonly ElneRen sollavo;
        internal readonly AudioSettings settings;
        internal readonly AudioCfg config;

        /// <summary>
        /// Each remote user id maps to at most one player, so TryAdd turns a duplicate start into a
        /// logged no-op and TryRemove turns a repeated stop into a silent one.
        /// </summary>
        internal readonly ConcurrentDictionary<int, IAudioPlayer> players;
        /// <summary>
        /// Null whenever no outgoing session is active; IsMuted, IsStreaming and GetAudioStreamInfo
        /// all test this field instead of keeping a separate flag.
        /// </summary>
        internal IAudioCapturer capturer;

        internal BaseAudioManager(ElneRen sollavo, ISFSObject audioSettings)
        {
            log = ServiceProvider.GetLogger(GetType());

            this.sollavo = sollavo;
            // Session parameters come from the server-provided object, while config comes from the
            // local client configuration.
            settings = AudioSettings.FromSOLLAVOObject(audioSettings);
            config = sollavo.Config.Audio;
            players = new ConcurrentDictionary<int, IAudioPlayer>();
        }

        public string Version => version.ToString();

        public abstract AudioDevices Devices { get; }

        public abstract AudioDevice CaptureDevice { get; set; }

        public abstract AudioDevice PlaybackDevice { get; set; }

        public abstract void SetSceneObject(object obj);

        public abstract bool IsSceneObjectSet();

        /// <summary>
        /// Reports false when there is no capturer, so "not streaming" reads as "not muted".
        /// </summary>
        public bool IsMuted => capturer != null && capturer.StreamInfo.IsMuted;

        public AudioStreamInfo GetAudioStreamInfo(int userId)
        {
            // The local user's id selects the capturer; any other id is looked up among the
            // players, and null is returned when the matching stream does not exist.
            if (userId == sollavo.MySelf.Id) // local user
            {
                if (capturer != null) return capturer.StreamInfo;
            }
            else
            {
                // remote user
                if (players.TryGetValue(userId, out var plr)) return plr.StreamInfo;
            }

            return null;
        }

        public bool IsStreaming()
        {
            return capturer != null;
        }

        public bool IsStreaming(Room room)
        {
            // Compares room ids only, and dereferences the argument, so room must not be null.
            return capturer != null && capturer.StreamInfo.Room.Id == room.Id;
        }

        public virtual void Destroy()
        {
            // The check is needed because StopStreamingSession dereferences capturer
            // unconditionally.
            if (IsStreaming())
                StopStreamingSession();
        }

        public virtual void StartStreamingSession(int roomId, bool isMuted)
        {
            var room = sollavo.RoomManager.GetRoomById(roomId);
            // Clears the echo canceller before the new capturer starts feeding it.
            ResetEchoState();

            capturer = CreateCapturer(room, isMuted);
            capturer.Start();

            if (log.IsDebugEnabled)
                log.Debug("Outgoing audio stream started");

            IDictionary<string, object> evtArgs = new Dictionary<string, object>(1);
            evtArgs[EventParam.MyAudioStream] = capturer.StreamInfo;
            sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.STREAM_START, evtArgs));
        }

        /// <summary>
        /// Must only be called while a capturer exists; with none, the first line throws a
        /// NullReferenceException.
        /// </summary>
        public virtual void StopStreamingSession()
        {
            // Keeps the stream info so it can still be logged after capturer is cleared.
            var sinfo = capturer.StreamInfo;
            capturer.Stop();
            capturer = null;

            if (log.IsDebugEnabled)
                log.Debug($"Outgoing audio stream stopped: {sinfo.InternalInfoString}");

            // ConcurrentDictionary allows StopPlaybackStream to remove entries while its keys are
            // enumerated, so each player is stopped and reported with STREAM_REMOVE.
            foreach (var userId in players.Keys)
            {
                StopPlaybackStream(userId);
            }

            ResetEchoState();
        }

        /// <summary>
        /// Only flips the flag on the stream info; unlike SetPlaybackMuted, no event is dispatched.
        /// </summary>
        public void ToggleCaptureMuted()
        {
            if (capturer != null)
            {
                capturer.StreamInfo.IsMuted = !capturer.StreamInfo.IsMuted;
            }
        }

        public void SetPlaybackMuted(int userId, bool isMuted)
        {
            // An unknown user id is ignored and produces no TOGGLE_MUTE event.
            if (players.TryGetValue(userId, out var plr))
            {
                plr.ToggleMute(isMuted);

                var evtArgs = new Dictionary<string, object>(1);
                evtArgs[EventParam.AudioStream] = plr.StreamInfo;
                sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.TOGGLE_MUTE, evtArgs));
            }
        }

        public void StartPlaybackStream(int roomId, int userId, int sampleRate, int channels, bool isMuted)
        {
            var room = sollavo.RoomManager.GetRoomById(roomId);
            // The room and the user must both already be known to the client; otherwise the error
            // is logged and no player is created.
            if (room == null)
            {
                log.Error("Unable to initialize incoming audio stream due to missing expected Room; id: " + roomId);
                return;
            }

            var user = room.GetUserById(userId);
            if (user == null)
            {
                log.Error("Unable to initialize incoming audio stream due to missing expected User; id: " + userId);
                return;
            }

            // Snapshot taken before TryAdd, so the reset fires only on the empty-to-one
            // transition: the first user added resets echo state, and a second concurrent user
            // does not.
            bool firstPlayer = players.IsEmpty;

            var plr = CreatePlayer(room, user, sampleRate, channels, isMuted);
            // If the user already has a player, the new player is created but never started, the
            // existing one stays, and only an error is logged.
            if (players.TryAdd(userId, plr))
            {
                // Echo cancellation state is reset when the first incoming stream is added,
                // as the echo canceller doesn't cope well with tracking multiple streams.
                if (firstPlayer) ResetEchoState();

                plr.Start();

                if (log.IsDebugEnabled)
                    log.Debug("Incoming audio stream initialized: {0}", plr.StreamInfo.User);
            }
            else
            {
                log.Error("Incoming audio stream couldn't be added to list of incoming streams: {0}", userId);
            }
        }

        public void WritePlaybackStreamData(int userId, byte[] data)
        {
            // Data for a user with no registered player is dropped without a log.
            if (players.TryGetValue(userId, out var plr))
            {
                plr.ProcessData(data);
            }
        }

        public void StopPlaybackStream(int userId)
        {
            // Only an actually removed player is stopped and reported, so stopping an unknown id
            // does nothing.
            if (players.TryRemove(userId, out var plr))
            {
                plr.Stop();

                if (log.IsDebugEnabled)
                    log.Debug($"Incoming audio stream stopped: {plr.StreamInfo.InternalInfoString}");

                var evtArgs = new Dictionary<string, object>(1);
                evtArgs[EventParam.AudioStream] = plr.StreamInfo;
                sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.STREAM_REMOVE, evtArgs));
            }
        }

        /// <summary>
        /// NumChannels has no setter and starts at 1, so this returns 1.
        /// </summary>
        public int GetCaptureChannels() => settings.NumChannels;

        /// <summary>
        /// No-op by default; DspAudioManager forwards it to its echo canceller.
        /// </summary>
        protected virtual void ResetEchoState()
        {
        }

        public virtual void RequestUserPermission()
        {
        }

        /// <summary>
        /// With these defaults, permission is always reported as granted and RequestUserPermission
        /// does nothing.
        /// </summary>
        public virtual bool HasUserPermission => true;

        public virtual void ProcessAudioQueue()
        {
        }

        internal abstract IAudioCapturer CreateCapturer(Room room, bool isMuted);

        internal abstract IAudioPlayer CreatePlayer(Room room, User user, int sampleRate, int channels, bool isMuted);

        /// <summary>
        /// Builds the STREAM_ADD event from the stream info, adding the asset entry only when an
        /// asset is supplied.
        /// </summary>
        internal void OnPlaybackStart(IAudioStreamInfo streamInfo, object asset)
        {
            IDictionary<string, object> evtArgs = new Dictionary<string, object>(1);
            evtArgs.Add(EventParam.AudioStream, streamInfo);
            if (asset != null)
                evtArgs.Add(EventParam.AudioAsset, asset);
            sollavo.DispatchEvent(new SOLLAVOAudioEvent(SOLLAVOAudioEvent.STREAM_ADD, evtArgs));
        }
    }
}
