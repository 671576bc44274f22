/*
 * Drives the audio feature end to end through two clients logged into a StandIn server with
 * AudioEnabled set, each joined to the Lobby before any audio request. Ready builds each client's
 * configuration and lets a test adjust its Audio section before login. Init has to run on a client
 * before it starts a stream: it sends InitAudioRequest, waits for INIT and checks that
 * AudioManager now exists. Streams are then started, muted, stopped or ended by leaving and
 * logging out, and each side checks the STREAM_ADD and STREAM_REMOVE events it receives for the
 * other. Both tests end in a finally block that calls LogOut, so the native threads are joined
 * even when an assertion fails.
 */
using Xunit;
using Zaltara.Client;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Audio;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Audio;

namespace ZaltaraClient.Tests.Jobs
{
    /// <summary>
    /// J26 through the embedded manager on the native stand-in (libAudioEngine.so). The native
    /// devices are one per process, so the capture belongs to the client that started streaming
    /// last. Each test logs its clients out at the end, which joins the native threads.
    /// </summary>
    public class AudioJobTests
    {
        /// <summary>
        /// The callback runs on cfg.Audio before Login, so flags such as MonitorInLevel or
        /// ExposeOutgoingFrames are set before the client connects; a null callback leaves the
        /// defaults untouched.
        /// </summary>
        private static TestClient Ready(StandIn server, string name, Action<AudioCfg> audio = null)
        {
            ConfigData cfg = server.Config();
            audio?.Invoke(cfg.Audio);
            TestClient c = server.Login(name, cfg);
            c.Join("Lobby");
            return c;
        }

        private static void Init(TestClient c)
        {
            c.Sfs.Send(new InitAudioRequest());
            c.Wait(SOLLAVOAudioEvent.INIT);
            // LogOut later decides from this non-null AudioManager whether the client still needs
            // logging out.
            Assert.NotNull(c.Sfs.AudioManager);
        }

        /// <summary>
        /// Stream events carry an AudioStreamInfo whose Id the tests compare with a user's
        /// MySelf.Id, so a stream is identified by the id of the user who owns it.
        /// </summary>
        private static int StreamOf(ApiEvent e)
        {
            return ((AudioStreamInfo)e.GetParam(EventParam.AudioStream)).Id;
        }

        private static void LogOut(params TestClient[] clients)
        {
            // A client that is already logged out, as one is inside the second test, has a null
            // AudioManager and is skipped, so calling LogOut twice on the same client sends no
            // second logout.
            foreach (TestClient c in clients.Where(c => c.Sfs.AudioManager != null))
            {
                c.Sfs.Send(new LogoutRequest());
                // Gets waits up to 10000 ms for LOGOUT and its result is not asserted, so a slow
                // logout does not hide an earlier failure from the try block.
                c.Gets(SOLLAVOEvent.LOGOUT, 10000);
            }
        }

        [Fact]
        public void TwoUsersHearEachOtherMuteAndStop()
        {
            using StandIn server = new StandIn(s => s.AudioEnabled = true);
            TestClient a = Ready(server, "alice", audio => audio.MonitorInLevel = true);
            TestClient b = Ready(server, "bob");

            try
            {
                // Validated before Init, the request fails with exactly one error.
                Assert.Single(Assert.Throws<SOLLAVOValidationException>(() => new StartAudioStreamRequest().Validate(a.Sfs)).Errors);
                Init(a);
                Init(b);
                // After Init, pointing the request at Chat rather than the joined Lobby fails
                // validation with a single error.
                Assert.Single(Assert.Throws<SOLLAVOValidationException>(() => new StartAudioStreamRequest(a.Sfs.RoomManager.GetRoomByName("Chat")).Validate(a.Sfs)).Errors);

                // The first client starts before the second, so the second holds the single native
                // capture and its tone is what the first client hears.
                a.Sfs.Send(new StartAudioStreamRequest());
                a.Wait(SOLLAVOAudioEvent.STREAM_START);
                b.Sfs.Send(new StartAudioStreamRequest());
                b.Wait(SOLLAVOAudioEvent.STREAM_START);
                // Each client gets a STREAM_ADD for the other's stream, whose Id matches the other
                // client's user id.
                Assert.Equal(a.Sfs.MySelf.Id, StreamOf(b.Wait(SOLLAVOAudioEvent.STREAM_ADD)));
                Assert.Equal(b.Sfs.MySelf.Id, StreamOf(a.Wait(SOLLAVOAudioEvent.STREAM_ADD)));

                // Bob holds the capture: his tone reaches Alice, is decoded and pulled by the device.
                AudioStreamInfo heard = a.Sfs.AudioManager.GetAudioStreamInfo(b.Sfs.MySelf.Id);
                // SpinUntil polls the live AudioStreamInfo until the stream has gone through more
                // than 10 cycles and its left level is above -40; on timeout the message reports
                // both values.
                Assert.True(SpinWait.SpinUntil(() => heard.Cycles > 10 && heard.LeftLevel > -40, TestClient.Timeout),
                    "cycles " + heard.Cycles + ", level " + heard.LeftLevel);
                Assert.Equal(48000, heard.SampleRate);

                // Muting shows right away in the sender's IsMuted, while the other client learns
                // of it only through a TOGGLE_MUTE event whose stream info has IsMuted set.
                a.Sfs.Send(new ToggleMuteAudioStreamRequest());
                Assert.True(a.Sfs.AudioManager.IsMuted);
                ApiEvent mute = b.Wait(SOLLAVOAudioEvent.TOGGLE_MUTE);
                Assert.True(((AudioStreamInfo)mute.GetParam(EventParam.AudioStream)).IsMuted);

                // Stopping one stream removes the pair on both sides: the stopping client gets a
                // STREAM_REMOVE for the other client's stream, and the other client gets one for
                // the stopped stream.
                a.Sfs.Send(new StopAudioStreamRequest());
                a.Wait(SOLLAVOAudioEvent.STREAM_STOP);
                Assert.Equal(b.Sfs.MySelf.Id, StreamOf(a.Wait(SOLLAVOAudioEvent.STREAM_REMOVE)));
                Assert.Equal(a.Sfs.MySelf.Id, StreamOf(b.Wait(SOLLAVOAudioEvent.STREAM_REMOVE)));
                Assert.False(a.Sfs.AudioManager.IsStreaming());
            }
            finally
            {
                LogOut(a, b);
            }
        }

        [Fact]
        public void DevicesOutgoingFramesAndLeavingEndStreams()
        {
            using StandIn server = new StandIn(s => s.AudioEnabled = true);
            // Only this client exposes outgoing frames, and it starts its stream last so that it
            // holds the capture.
            TestClient a = Ready(server, "alice", audio => audio.ExposeOutgoingFrames = true);
            TestClient b = Ready(server, "bob");

            try
            {
                Init(a);
                Init(b);
                b.Sfs.Send(new StartAudioStreamRequest());
                b.Wait(SOLLAVOAudioEvent.STREAM_START);
                a.Sfs.Send(new StartAudioStreamRequest());
                a.Wait(SOLLAVOAudioEvent.STREAM_START);
                a.Wait(SOLLAVOAudioEvent.STREAM_ADD);

                // Alice holds the capture: one period (20 ms at 48 kHz) of the tone per frame.
                using (AudioFrame frame = (AudioFrame)a.Wait(SOLLAVOAudioEvent.OUTGOING_FRAME).GetParam(EventParam.AudioFrame))
                {
                    // 960 samples is 48000 samples per second times 0.020 s; a non-zero sample
                    // shows the frame holds the tone rather than silence.
                    Assert.Equal(960, frame.Samples.Length);
                    Assert.Contains(frame.Samples.ToArray(), s => s != 0);
                }

                AudioDevices devices = a.Sfs.AudioManager.Devices;
                // The device lists hold exactly one capture and one playback device; assigning
                // them back checks selection by Id and the IsSelected flag.
                AudioDevice mic = Assert.Single(devices.CaptureDevices);
                AudioDevice speaker = Assert.Single(devices.PlaybackDevices);
                Assert.Equal("Null Capture", mic.Name);
                a.Sfs.AudioManager.CaptureDevice = mic;
                a.Sfs.AudioManager.PlaybackDevice = speaker;
                Assert.Equal(mic.Id, a.Sfs.AudioManager.CaptureDevice.Id);
                Assert.True(a.Sfs.AudioManager.PlaybackDevice.IsSelected);

                // Leaving the room ends Bob's stream, for him and for Alice.
                Room lobby = b.Sfs.LastJoinedRoom;
                // Leaving the room stops the leaver's stream without any StopAudioStreamRequest.
                b.Sfs.Send(new LeaveRoomRequest(lobby));
                b.Wait(SOLLAVOAudioEvent.STREAM_STOP);
                Assert.False(b.Sfs.AudioManager.IsStreaming());
                Assert.Equal(b.Sfs.MySelf.Id, StreamOf(a.Wait(SOLLAVOAudioEvent.STREAM_REMOVE)));

                // So does logging out.
                b.Join("Lobby");
                // STREAM_START is not awaited here; the other client's STREAM_ADD is enough to
                // show that the stream is up again.
                b.Sfs.Send(new StartAudioStreamRequest());
                Assert.Equal(b.Sfs.MySelf.Id, StreamOf(a.Wait(SOLLAVOAudioEvent.STREAM_ADD)));
                // The id is read before LogOut so that the comparison afterwards does not depend
                // on MySelf once the session has ended.
                int bob = b.Sfs.MySelf.Id;
                LogOut(b);
                Assert.Null(b.Sfs.AudioManager);
                Assert.Equal(bob, StreamOf(a.Wait(SOLLAVOAudioEvent.STREAM_REMOVE)));
            }
            finally
            {
                // The second client is already logged out at this point, and LogOut skips it
                // through the null AudioManager check.
                LogOut(a, b);
            }
        }
    }
}
