/*
 * Checks session and room behaviour for clients connected over TCP to a StandIn server, with a
 * fresh server for each test. server.Login gives a client that is already logged in;
 * server.Connect gives a connected client that sends its own LoginRequest. Each test acts through
 * requests and then compares the event that TestClient.Wait returns with the state of the
 * client-side managers and Room and User objects. Code, RoomOf and UserOf unpack the ErrorCode,
 * Room and User params of an event. The last test holds the server's private zone lock so that two
 * joins are in flight together.
 */
using System.Reflection;
using Xunit;
using Zaltara.Client;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;
using Zaltara.Client.Util.Monitor;
using Zaltara.Server;

namespace ZaltaraClient.Tests.Jobs
{
    /// <summary>
    /// J6 (disconnect), J7-J14 and J28 through ElneRen against the stand-in over TCP, and the
    /// error paths of a request sent before login or while a join is under way.
    /// </summary>
    public class SessionAndRoomJobTests
    {
        /// <summary>
        /// The param holds a boxed short, and C# unboxing requires the exact type, so reading it as
        /// int would throw InvalidCastException.
        /// </summary>
        private static short Code(ApiEvent e) => (short)e.GetParam(EventParam.ErrorCode);
        private static Room RoomOf(ApiEvent e) => (Room)e.GetParam(EventParam.Room);
        private static User UserOf(ApiEvent e) => (User)e.GetParam(EventParam.User);

        [Fact]
        public void J6_DisconnectAndKillConnectionRaiseConnectionLost()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("a");
            TestClient b = server.Login("b");

            // An explicit Disconnect is reported with the MANUAL reason and leaves IsConnected
            // false.
            a.Sfs.Disconnect();
            Assert.Equal(ClientDisconnectionReason.MANUAL, a.Wait(SOLLAVOEvent.CONNECTION_LOST).GetParam(EventParam.DisconnectionReason));
            Assert.False(a.Sfs.IsConnected);

            // An unexpected drop with reconnection off (0 seconds at login) is final.
            b.Sfs.KillConnection();
            Assert.Equal(ClientDisconnectionReason.UNKNOWN, b.Wait(SOLLAVOEvent.CONNECTION_LOST).GetParam(EventParam.DisconnectionReason));
            Assert.False(b.Sfs.IsConnected);
            // A zero timeout makes this a check that no CONNECTION_RETRY has arrived, rather than
            // a wait for one.
            Assert.False(b.Gets(SOLLAVOEvent.CONNECTION_RETRY, 0));
        }

        [Fact]
        public void J7_ThreadSafeModeDeliversEventsOnlyThroughProcessEvents()
        {
            using StandIn server = new StandIn();
            ConfigData cfg = server.Config();
            // With ThreadSafeMode, events are held until ProcessEvents is called instead of
            // reaching listeners by themselves.
            cfg.ThreadSafeMode = true;
            using TestClient c = new TestClient();
            int thread = -1;
            c.Sfs.AddEventListener(SOLLAVOEvent.CONNECTION, e => thread = Environment.CurrentManagedThreadId);

            c.Sfs.Connect(cfg);
            // IsConnected turns true while the listener has not run yet; for 300 ms no CONNECTION
            // event arrives without a ProcessEvents call.
            Assert.True(SpinWait.SpinUntil(() => c.Sfs.IsConnected, TestClient.Timeout));
            Assert.False(c.Gets(SOLLAVOEvent.CONNECTION, 300));

            // ProcessEvents is called on the test thread, and the recorded thread id shows the
            // listener ran on that thread.
            Assert.True(SpinWait.SpinUntil(() => { c.Sfs.ProcessEvents(); return thread != -1; }, TestClient.Timeout));
            Assert.Equal(Environment.CurrentManagedThreadId, thread);
            Assert.True((bool)c.Wait(SOLLAVOEvent.CONNECTION).GetParam(EventParam.Success));
        }

        [Fact]
        public void J8_LagMonitorReportsPingPongOnceLoggedIn()
        {
            using StandIn server = new StandIn();
            TestClient c = server.Connect();
            // Enabled before login, the monitor is not created and LagMonitor stays null.
            c.Sfs.EnableLagMonitor(true, 1);
            Assert.Null(c.Sfs.LagMonitor);

            c.Sfs.Send(new LoginRequest("lag"));
            c.Wait(SOLLAVOEvent.LOGIN);
            // After login the same call creates the monitor, whose PING_PONG carries a LagValue
            // with an average between its minimum and maximum.
            c.Sfs.EnableLagMonitor(true, 1);
            LagValue lag = (LagValue)c.Wait(SOLLAVOEvent.PING_PONG).GetParam(EventParam.LagValue);
            Assert.True(lag.Minimum >= 0);
            Assert.InRange(lag.Average, lag.Minimum, lag.Maximum);

            // A logout stops the monitor; it can be enabled again after the next login.
            c.Sfs.Send(new LogoutRequest());
            c.Wait(SOLLAVOEvent.LOGOUT);
            c.Sfs.Send(new LoginRequest("lag"));
            c.Wait(SOLLAVOEvent.LOGIN);
            // Drains any PING_PONG already received, so the Wait below can only succeed through
            // the monitor that is enabled again after the new login.
            while (c.Gets(SOLLAVOEvent.PING_PONG, 0))
            {
            }
            c.Sfs.EnableLagMonitor(true, 1);
            c.Wait(SOLLAVOEvent.PING_PONG);

            // Disabling the monitor sets LagMonitor back to null.
            c.Sfs.EnableLagMonitor(false);
            Assert.Null(c.Sfs.LagMonitor);
        }

        [Fact]
        public void J9_IdleClientGetsConnectionLostWithTheIdleReason()
        {
            using StandIn server = new StandIn(s => s.IdleTimeoutSeconds = 1);
            // With a one-second idle timeout and no login, the connection is lost with the IDLE
            // reason.
            TestClient c = server.Connect();

            Assert.Equal(ClientDisconnectionReason.IDLE, c.Wait(SOLLAVOEvent.CONNECTION_LOST).GetParam(EventParam.DisconnectionReason));
            Assert.False(c.Sfs.IsConnected);
        }

        [Fact]
        public void J10_LoginLoginErrorsAndLogout()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("alice");
            Assert.Equal("alice", a.Sfs.MySelf.Name);
            Assert.True(a.Sfs.MySelf.IsItMe);
            // MySelf is the same User object that the user manager holds under that name.
            Assert.Same(a.Sfs.MySelf, a.Sfs.UserManager.GetUserByName("alice"));
            Assert.True(a.Sfs.RoomManager.ContainsRoom("Lobby"));
            // An empty name logs in as a guest.
            Assert.True(server.Login("").Sfs.MySelf.IsGuest);

            TestClient b = server.Connect();
            // A name that is already logged in gets LOGIN_ALREADY_LOGGED and an unknown zone gets
            // LOGIN_ZONE_UNKNOWN; neither failure sets MySelf.
            b.Sfs.Send(new LoginRequest("alice"));
            Assert.Equal((short)SOLLAVOErrorCode.LOGIN_ALREADY_LOGGED, Code(b.Wait(SOLLAVOEvent.LOGIN_ERROR)));
            b.Sfs.Send(new LoginRequest("bob", "", "NoSuchZone"));
            Assert.Equal((short)SOLLAVOErrorCode.LOGIN_ZONE_UNKNOWN, Code(b.Wait(SOLLAVOEvent.LOGIN_ERROR)));
            Assert.Null(b.Sfs.MySelf);

            // Logout reports the zone name, clears MySelf and empties the room manager, after
            // which the other client can log in under the freed name.
            a.Sfs.Send(new LogoutRequest());
            Assert.Equal(StandIn.ZONE, a.Wait(SOLLAVOEvent.LOGOUT).GetParam(EventParam.ZoneName));
            Assert.Null(a.Sfs.MySelf);
            Assert.Equal(0, a.Sfs.RoomManager.RoomCount);
            b.Sfs.Send(new LoginRequest("alice"));
            Assert.Equal("alice", UserOf(b.Wait(SOLLAVOEvent.LOGIN)).Name);

            // A server with a user list checks the password, which LoginRequest sends hashed.
            using StandIn guarded = new StandIn(s => s.Users["carol"] = "secret");
            TestClient c = guarded.Connect();
            // A wrong password gets LOGIN_BAD_PASSWORD, and the right one logs in.
            c.Sfs.Send(new LoginRequest("carol", "wrong"));
            Assert.Equal((short)SOLLAVOErrorCode.LOGIN_BAD_PASSWORD, Code(c.Wait(SOLLAVOEvent.LOGIN_ERROR)));
            c.Sfs.Send(new LoginRequest("carol", "secret"));
            Assert.Equal("carol", UserOf(c.Wait(SOLLAVOEvent.LOGIN)).Name);
        }

        [Fact]
        public void J11_JoinLeaveJoinErrorsAndTheUserPushes()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("a");
            TestClient b = server.Login("b");

            Room lobby = a.Join("Lobby");
            Assert.True(lobby.IsJoined);
            Assert.Same(lobby, a.Sfs.LastJoinedRoom);
            // b is outside the room but subscribed to its group: it gets the count.
            ApiEvent count = b.Wait(SOLLAVOEvent.USER_COUNT_CHANGE);
            // The count of 1 is the one client that has joined, and the outsider's own Room copy
            // shows the same UserCount.
            Assert.Equal(1, count.GetParam(EventParam.UserCount));
            Assert.Equal(1, b.Sfs.RoomManager.GetRoomByName("Lobby").UserCount);

            b.Join("Lobby");
            ApiEvent enter = a.Wait(SOLLAVOEvent.USER_ENTER_ROOM);
            Assert.Equal("b", UserOf(enter).Name);
            Assert.NotNull(lobby.GetUserByName("b"));

            // With no room given, the leave applies to the last joined room, so WasLastJoined is
            // true on the leaver's own event and LastJoinedRoom becomes null.
            b.Sfs.Send(new LeaveRoomRequest());
            ApiEvent own = b.Wait(SOLLAVOEvent.USER_EXIT_ROOM);
            Assert.True((bool)own.GetParam(EventParam.WasLastJoined));
            Assert.Null(b.Sfs.LastJoinedRoom);
            Assert.Empty(b.Sfs.GetJoinedRooms());
            Assert.Equal("b", UserOf(a.Wait(SOLLAVOEvent.USER_EXIT_ROOM)).Name);
            Assert.Null(lobby.GetUserByName("b"));

            // A user lost: b drops while in the room.
            b.Join("Lobby");
            a.Wait(SOLLAVOEvent.USER_ENTER_ROOM);
            // After a disconnect, the remaining client gets USER_EXIT_ROOM with WasLastJoined
            // false, and the user is gone from its user manager altogether.
            b.Sfs.Disconnect();
            ApiEvent lost = a.Wait(SOLLAVOEvent.USER_EXIT_ROOM);
            Assert.Equal("b", UserOf(lost).Name);
            Assert.False((bool)lost.GetParam(EventParam.WasLastJoined));
            Assert.False(a.Sfs.UserManager.ContainsUserName("b"));
            Assert.Equal(new[] { "a" }, lobby.UserList.Select(u => u.Name));

            // Wrong password, then full room (one place, taken by its creator).
            a.Sfs.Send(new CreateRoomRequest(new RoomSettings("Locked") { Password = "pw", MaxUsers = 1 }, true));
            a.Wait(SOLLAVOEvent.ROOM_JOIN);
            TestClient c = server.Login("c");
            c.Sfs.Send(new JoinRoomRequest("Locked", "wrong"));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_WRONG_PASSWORD, Code(c.Wait(SOLLAVOEvent.ROOM_JOIN_ERROR)));
            // The right password gets past the password check and then fails on capacity, while
            // the wrong one got ROOM_WRONG_PASSWORD even though the room was full, so the password
            // is checked first.
            c.Sfs.Send(new JoinRoomRequest("Locked", "pw"));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_FULL, Code(c.Wait(SOLLAVOEvent.ROOM_JOIN_ERROR)));
            Assert.Empty(c.Sfs.GetJoinedRooms());
        }

        [Fact]
        public void J12_CreateRoomIsSeenByOthersAndRemovedWhenItEmpties()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("a");
            TestClient b = server.Login("b");

            a.Sfs.Send(new CreateRoomRequest(new RoomSettings("Arena") { MaxUsers = 4 }));
            // The creator was not joined by this request; both clients get ROOM_ADD with their own
            // Room object, and the two share the same Id.
            Room mine = RoomOf(a.Wait(SOLLAVOEvent.ROOM_ADD));
            Room seen = RoomOf(b.Wait(SOLLAVOEvent.ROOM_ADD));
            Assert.Equal(mine.Id, seen.Id);
            Assert.Equal(4, seen.MaxUsers);
            Assert.Same(seen, b.Sfs.RoomManager.GetRoomByName("Arena"));
            Assert.Same(mine, a.Sfs.RoomManager.GetRoomById(mine.Id));

            // Creating a second room with the same name gets ROOM_NAME_TAKEN.
            a.Sfs.Send(new CreateRoomRequest(new RoomSettings("Arena")));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_NAME_TAKEN, Code(a.Wait(SOLLAVOEvent.ROOM_CREATION_ERROR)));

            // Once the creator joins the room and then leaves it empty, the room is removed from
            // both clients' managers.
            a.Join("Arena");
            a.Sfs.Send(new LeaveRoomRequest());
            Assert.Equal(mine.Id, RoomOf(b.Wait(SOLLAVOEvent.ROOM_REMOVE)).Id);
            Assert.Equal(mine.Id, RoomOf(a.Wait(SOLLAVOEvent.ROOM_REMOVE)).Id);
            Assert.False(b.Sfs.RoomManager.ContainsRoom(mine.Id));
            Assert.False(a.Sfs.RoomManager.ContainsRoom("Arena"));
        }

        [Fact]
        public void J13_OwnerChangesNamePasswordStateAndCapacity()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("a");
            TestClient b = server.Login("b");
            // Created with the creator joined; the permission error below shows that only the
            // creator may change the room, while the other client merely sees ROOM_ADD.
            a.Sfs.Send(new CreateRoomRequest(new RoomSettings("R13"), true));
            int id = RoomOf(a.Wait(SOLLAVOEvent.ROOM_JOIN)).Id;
            Room rb = RoomOf(b.Wait(SOLLAVOEvent.ROOM_ADD));
            Room ra = a.Sfs.RoomManager.GetRoomById(id);
            TestClient[] both = { a, b };

            // A rename by a client that did not create the room is refused with
            // NOT_ENOUGH_PERMISSION.
            b.Sfs.Send(new ChangeRoomNameRequest(rb, "Stolen"));
            Assert.Equal((short)SOLLAVOErrorCode.NOT_ENOUGH_PERMISSION, Code(b.Wait(SOLLAVOEvent.ROOM_NAME_CHANGE_ERROR)));

            // Both clients get ROOM_NAME_CHANGE with the old name; the other client's manager then
            // finds the same Room under the new name only.
            a.Sfs.Send(new ChangeRoomNameRequest(ra, "R13b"));
            foreach (TestClient c in both)
                Assert.Equal("R13", c.Wait(SOLLAVOEvent.ROOM_NAME_CHANGE).GetParam(EventParam.OldName));
            Assert.Equal("R13b", ra.Name);
            Assert.Same(rb, b.Sfs.RoomManager.GetRoomByName("R13b"));
            Assert.False(b.Sfs.RoomManager.ContainsRoom("R13"));

            // Setting a password sets IsPasswordProtected on both clients' copies of the room.
            a.Sfs.Send(new ChangeRoomPasswordStateRequest(ra, "pw"));
            foreach (TestClient c in both)
                Assert.True(RoomOf(c.Wait(SOLLAVOEvent.ROOM_PASSWORD_STATE_CHANGE)).IsPasswordProtected);
            Assert.True(ra.IsPasswordProtected && rb.IsPasswordProtected);

            // Capacity becomes 5 users and 2 spectators on both copies once each client has had
            // its ROOM_CAPACITY_CHANGE.
            a.Sfs.Send(new ChangeRoomCapacityRequest(ra, 5, 2));
            foreach (TestClient c in both)
                c.Wait(SOLLAVOEvent.ROOM_CAPACITY_CHANGE);
            Assert.Equal((5, 2), (ra.MaxUsers, ra.MaxSpectators));
            Assert.Equal((5, 2), (rb.MaxUsers, rb.MaxSpectators));
        }

        [Fact]
        public void J14_RoomAndUserVariablesReachBothClients()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("a");
            TestClient b = server.Login("b");
            a.Join("Lobby");
            b.Join("Lobby");
            // Waiting for the entry ensures both users are in the room before variables are set,
            // so each receives the updates.
            a.Wait(SOLLAVOEvent.USER_ENTER_ROOM);
            TestClient[] both = { a, b };

            // The update lists the changed names, and the value can be read through each client's
            // own Room.
            a.Sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable> { new SOLLAVORoomVariable("topic", "chess") }));
            foreach (TestClient c in both)
            {
                ApiEvent e = c.Wait(SOLLAVOEvent.ROOM_VARIABLES_UPDATE);
                Assert.Equal(new[] { "topic" }, (IEnumerable<string>)e.GetParam(EventParam.ChangedVars));
                Assert.Equal("chess", c.Sfs.RoomManager.GetRoomByName("Lobby").GetVariable("topic").StringValue);
            }

            // Both clients get USER_VARIABLES_UPDATE naming the setter, and the value shows on
            // MySelf as well as on the other client's copy.
            a.Sfs.Send(new SetUserVariablesRequest(new List<UserVariable> { new SOLLAVOUserVariable("score", 42) }));
            foreach (TestClient c in both)
                Assert.Equal("a", UserOf(c.Wait(SOLLAVOEvent.USER_VARIABLES_UPDATE)).Name);
            Assert.Equal(42, a.Sfs.MySelf.GetVariable("score").IntValue);
            Assert.Equal(42, b.Sfs.UserManager.GetUserByName("a").GetVariable("score").IntValue);
        }

        [Fact]
        public void J28_ManagerQueriesReflectTheEvents()
        {
            using StandIn server = new StandIn();
            TestClient a = server.Login("a");
            TestClient b = server.Login("b");
            Room lobby = a.Join("Lobby");
            b.Join("Lobby");
            a.Wait(SOLLAVOEvent.USER_ENTER_ROOM);
            // The count push reaches the users inside the room too.
            Assert.True(SpinWait.SpinUntil(() => lobby.UserCount == 2, TestClient.Timeout));

            IRoomManager rooms = a.Sfs.RoomManager;
            Assert.Same(lobby, rooms.GetRoomByName("Lobby"));
            Assert.Same(lobby, rooms.GetRoomById(lobby.Id));
            // Only the default group is subscribed, so Game 1 from the games group is not known.
            Assert.Equal(new[] { "default" }, rooms.GetRoomGroups());
            // The group's room order is not relied on; names are sorted before comparing.
            Assert.Equal(new[] { "Chat", "Lobby", "MMO Square" }, rooms.GetRoomListFromGroup("default").Select(r => r.Name).OrderBy(n => n));
            Assert.True(rooms.ContainsRoomInGroup("Lobby", "default"));
            Assert.False(rooms.ContainsRoom("Game 1"));
            Assert.Equal(new[] { lobby }, rooms.GetJoinedRooms());

            IUserManager users = a.Sfs.UserManager;
            User bOnA = users.GetUserByName("b");
            Assert.Same(bOnA, users.GetUserById(bOnA.Id));
            Assert.Equal(2, users.UserCount);
            // GetUserRooms lists the rooms the user shares with this client, here the Lobby alone.
            Assert.Equal(new[] { lobby }, rooms.GetUserRooms(bOnA));
            Assert.Equal(new[] { "a", "b" }, lobby.UserList.Select(u => u.Name).OrderBy(n => n));
            Assert.True(bOnA.IsJoinedInRoom(lobby));

            // Once the other user has left the only shared room, it is dropped from the user
            // manager and has no rooms left; the room's UserCount is polled because it arrives
            // through a separate count push.
            b.Sfs.Send(new LeaveRoomRequest());
            a.Wait(SOLLAVOEvent.USER_EXIT_ROOM);
            Assert.False(users.ContainsUserId(bOnA.Id));
            Assert.Equal(1, users.UserCount);
            Assert.Empty(rooms.GetUserRooms(bOnA));
            Assert.True(SpinWait.SpinUntil(() => lobby.UserCount == 1, TestClient.Timeout));
        }

        [Fact]
        public void RequestBeforeLoginAndASecondJoinUnderWayAreRefused()
        {
            using StandIn server = new StandIn();
            TestClient c = server.Connect();
            // A join sent before login gets ROOM_JOIN_ERROR with NOT_LOGGED_IN.
            c.Sfs.Send(new JoinRoomRequest("Lobby"));
            Assert.Equal((short)SOLLAVOErrorCode.NOT_LOGGED_IN, Code(c.Wait(SOLLAVOEvent.ROOM_JOIN_ERROR)));

            c.Sfs.Send(new LoginRequest("c"));
            c.Wait(SOLLAVOEvent.LOGIN);
            // A join that fails its validation or cannot be sent (a name over the 65535-byte
            // string limit) does not hold up the next one.
            c.Sfs.Send(new JoinRoomRequest(-1));
            c.Sfs.Send(new JoinRoomRequest(new string('r', 70000)));
            // The stand-in handles frames under its zone lock: holding it keeps the first join
            // under way while the second is sent.
            object zone = typeof(GameServer).GetField("Zone", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server.Server);
            lock (zone)
            {
                // Both joins are sent while the zone lock is held; only the first ends in
                // ROOM_JOIN.
                c.Sfs.Send(new JoinRoomRequest("Lobby"));
                c.Sfs.Send(new JoinRoomRequest("Chat"));
            }

            Room lobby = RoomOf(c.Wait(SOLLAVOEvent.ROOM_JOIN));
            Assert.Equal("Lobby", lobby.Name);
            // The leave is answered after anything a second join would have got.
            c.Sfs.Send(new LeaveRoomRequest(lobby));
            c.Wait(SOLLAVOEvent.USER_EXIT_ROOM);
            // By the time the leave is answered no ROOM_JOIN for Chat has arrived, and no rooms
            // remain joined.
            Assert.False(c.Gets(SOLLAVOEvent.ROOM_JOIN, 0));
            Assert.Empty(c.Sfs.GetJoinedRooms());
        }
    }
}
