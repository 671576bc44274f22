/*
 * Runs feature scenarios against a StandIn server, each test with its own server and freshly
 * logged-in clients. A test sends requests through c.Sfs and checks two things: the event that
 * TestClient.Wait returns and the client-side managers or entities right after it, often by
 * asserting that a push updated the same User, Room or Buddy instance the client already held.
 * Error cases go through ErrorCode, which reads the short code from the named error event. Sync
 * sends a sync extension request and waits for its answer, so requests that get no reply of their
 * own are known to be handled.
 */
using Xunit;
using Zaltara.Client;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Invitation;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Buddylist;
using Zaltara.Client.Requests.Cluster;
using Zaltara.Client.Requests.Invitations;
using Zaltara.Client.Requests.MMO;
using Zaltara.Client.Util;
using Zaltara.Server;

namespace ZaltaraClient.Tests.Jobs
{
    /// <summary>Jobs J15-J23 and J25, each through ElneRen against the stand-in.</summary>
    public class FeatureJobTests
    {
        /// <summary>
        /// The ErrorCode param is a boxed short and has to be unboxed as short, which is why
        /// callers compare it with the error enum cast to short.
        /// </summary>
        private static short ErrorCode(TestClient c, string errorEvent)
        {
            return (short)c.Wait(errorEvent).GetParam(EventParam.ErrorCode);
        }

        /// <summary>Returns once the server has handled everything the client sent before.</summary>
        private static void Sync(TestClient c)
        {
            // This is used after UnbanUsersFromRoomRequest, which produces no event the test could
            // wait for.
            c.Sfs.Send(new ExtensionRequest("sync"));
            c.Wait(SOLLAVOEvent.EXTENSION_RESPONSE);
        }

        /// <summary>
        /// Builds a one-entry object for message data, extension and invitation params; the MMO
        /// item test adds its other keys to the object this returns.
        /// </summary>
        private static ISFSObject Obj(string key, int value)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(key, value);
            return o;
        }

        [Fact]
        public void J15_SubscribeAndUnsubscribeRoomGroup()
        {
            using StandIn server = new StandIn();
            TestClient c = server.Login("alice");
            IRoomManager rooms = c.Sfs.RoomManager;
            // Game 1 belongs to the games group, which a fresh login has not subscribed to, so the
            // room manager does not know it until the subscribe.
            Assert.Null(rooms.GetRoomByName("Game 1"));

            c.Sfs.Send(new SubscribeRoomGroupRequest("games"));
            ApiEvent e = c.Wait(SOLLAVOEvent.ROOM_GROUP_SUBSCRIBE);
            Assert.Equal("games", e.GetParam(EventParam.GroupId));
            Assert.Equal(new[] { "Game 1" }, ((IList<Room>)e.GetParam(EventParam.NewRooms)).Select(r => r.Name));
            Assert.True(rooms.ContainsGroup("games"));
            Assert.True(rooms.ContainsRoomInGroup("Game 1", "games"));

            // Subscribing to the same group a second time gets ROOM_GROUP_ALREADY_SUBSCRIBED
            // instead of a second ROOM_GROUP_SUBSCRIBE.
            c.Sfs.Send(new SubscribeRoomGroupRequest("games"));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_GROUP_ALREADY_SUBSCRIBED, ErrorCode(c, SOLLAVOEvent.ROOM_GROUP_SUBSCRIBE_ERROR));

            // Unsubscribing drops the group's rooms from the local manager, while rooms of other
            // groups such as Lobby stay.
            c.Sfs.Send(new UnsubscribeRoomGroupRequest("games"));
            Assert.Equal("games", c.Wait(SOLLAVOEvent.ROOM_GROUP_UNSUBSCRIBE).GetParam(EventParam.GroupId));
            Assert.False(rooms.ContainsGroup("games"));
            Assert.Null(rooms.GetRoomByName("Game 1"));
            Assert.NotNull(rooms.GetRoomByName("Lobby"));

            // Unsubscribing from a group that was never subscribed gets ROOM_GROUP_NOT_SUBSCRIBED.
            c.Sfs.Send(new UnsubscribeRoomGroupRequest("nowhere"));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_GROUP_NOT_SUBSCRIBED, ErrorCode(c, SOLLAVOEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR));
        }

        [Fact]
        public void J16_SpectatorBecomesPlayerAndBack()
        {
            using StandIn server = new StandIn();
            TestClient alice = server.Login("alice");
            TestClient bob = server.Login("bob");
            // The first client to join Game 1 becomes a player; the second joins as a spectator.
            Room game = alice.Join("Game 1");
            Assert.True(alice.Sfs.MySelf.IsPlayerInRoom(game));
            Room bobsGame = bob.Join("Game 1", asSpectator: true);
            Assert.True(bob.Sfs.MySelf.IsSpectatorInRoom(bobsGame));
            // This is the second client as held by the first client's manager; the later
            // Assert.Same checks show that pushes update this instance rather than replace it.
            User bobAtAlice = (User)alice.Wait(SOLLAVOEvent.USER_ENTER_ROOM).GetParam(EventParam.User);
            Assert.True(bobAtAlice.IsSpectatorInRoom(game));

            bob.Sfs.Send(new SpectatorToPlayerRequest());
            ApiEvent e = bob.Wait(SOLLAVOEvent.SPECTATOR_TO_PLAYER);
            // The new player gets id 2, since the first client is already a player in the room.
            Assert.Equal(2, e.GetParam(EventParam.PlayerId));
            Assert.True(bob.Sfs.MySelf.IsPlayerInRoom(bobsGame));
            Assert.True(bob.Sfs.MySelf.IsPlayer);
            Assert.Equal(2, bob.Sfs.MySelf.GetPlayerId(bobsGame));
            // The other client receives SPECTATOR_TO_PLAYER carrying the same User instance, and
            // its room view turns that user into a player.
            Assert.Same(bobAtAlice, alice.Wait(SOLLAVOEvent.SPECTATOR_TO_PLAYER).GetParam(EventParam.User));
            Assert.True(bobAtAlice.IsPlayerInRoom(game));

            bob.Sfs.Send(new PlayerToSpectatorRequest());
            bob.Wait(SOLLAVOEvent.PLAYER_TO_SPECTATOR);
            Assert.True(bob.Sfs.MySelf.IsSpectator);
            alice.Wait(SOLLAVOEvent.PLAYER_TO_SPECTATOR);
            Assert.True(bobAtAlice.IsSpectatorInRoom(game));
            Assert.False(bobAtAlice.IsPlayerInRoom(game));
        }

        [Fact]
        public void J17_FindRoomsAndUsersByMatchExpression()
        {
            using StandIn server = new StandIn();
            TestClient alice = server.Login("alice");
            TestClient bob = server.Login("bob");

            // Creates two rooms whose level variable is 1 and 9; only the one above 5 matches the
            // search below.
            foreach ((string name, int level) in new[] { ("Easy", 1), ("Hard", 9) })
            {
                RoomSettings settings = new RoomSettings(name) { Variables = { new SOLLAVORoomVariable("level", level) } };
                alice.Sfs.Send(new CreateRoomRequest(settings));
                alice.Wait(SOLLAVOEvent.ROOM_ADD);
            }

            // Waiting for each USER_VARIABLES_UPDATE makes sure both users' variables are stored
            // before FindUsersRequest runs.
            alice.Sfs.Send(new SetUserVariablesRequest(new List<UserVariable> { new SOLLAVOUserVariable("age", 20), new SOLLAVOUserVariable("land", "it") }));
            alice.Wait(SOLLAVOEvent.USER_VARIABLES_UPDATE);
            bob.Sfs.Send(new SetUserVariablesRequest(new List<UserVariable> { new SOLLAVOUserVariable("age", 30), new SOLLAVOUserVariable("land", "fr") }));
            bob.Wait(SOLLAVOEvent.USER_VARIABLES_UPDATE);

            alice.Sfs.Send(new FindRoomsRequest(new MatchExpression("level", NumberMatch.GREATER_THAN, 5)));
            IList<Room> found = (IList<Room>)alice.Wait(SOLLAVOEvent.ROOM_FIND_RESULT).GetParam(EventParam.RoomList);
            Assert.Equal(new[] { "Hard" }, found.Select(r => r.Name));
            Assert.Equal(9, found[0].GetVariable("level").IntValue);

            // And combines the two conditions: age 20 passes GREATER_THAN 10 but land "it" fails
            // EQUALS "fr", while age 30 with "fr" passes both, so exactly one user is returned.
            alice.Sfs.Send(new FindUsersRequest(new MatchExpression("age", NumberMatch.GREATER_THAN, 10).And("land", StringMatch.EQUALS, "fr")));
            IList<User> users = (IList<User>)alice.Wait(SOLLAVOEvent.USER_FIND_RESULT).GetParam(EventParam.UserList);
            Assert.Equal(new[] { "bob" }, users.Select(u => u.Name));
            Assert.Equal(30, users[0].GetVariable("age").IntValue);
        }

        [Fact]
        public void J18_PublicPrivateModeratorAdminAndObjectMessages()
        {
            using StandIn server = new StandIn(s => s.Admins.Add("alice"));
            // Because this name is in the server's Admins list before login, the client gets
            // IsAdmin, which the test checks once both clients have joined.
            TestClient alice = server.Login("alice");
            TestClient bob = server.Login("bob");
            Room lobby = alice.Join("Lobby");
            bob.Join("Lobby");
            // The second client's User, as the first client sees it, gives the Id for the private
            // message and the target for TO_USER.
            User bobAtAlice = (User)alice.Wait(SOLLAVOEvent.USER_ENTER_ROOM).GetParam(EventParam.User);
            Assert.True(alice.Sfs.MySelf.IsAdmin);

            alice.Sfs.Send(new PublicMessageRequest("hi all"));
            ApiEvent e = bob.Wait(SOLLAVOEvent.PUBLIC_MESSAGE);
            Assert.Equal("hi all", e.GetParam(EventParam.Message));
            Assert.Equal("alice", ((User)e.GetParam(EventParam.Sender)).Name);
            Assert.Equal("Lobby", ((Room)e.GetParam(EventParam.Room)).Name);
            // The sender receives its own public message as well.
            Assert.Equal("hi all", alice.Wait(SOLLAVOEvent.PUBLIC_MESSAGE).GetParam(EventParam.Message));

            alice.Sfs.Send(new PrivateMessageRequest("psst", bobAtAlice.Id, Obj("n", 1)));
            e = bob.Wait(SOLLAVOEvent.PRIVATE_MESSAGE);
            Assert.Equal("psst", e.GetParam(EventParam.Message));
            Assert.Equal("alice", ((User)e.GetParam(EventParam.Sender)).Name);
            // The object passed with a private message arrives under the Data param.
            Assert.Equal(1, ((ISFSObject)e.GetParam(EventParam.Data)).GetInt("n"));

            alice.Sfs.Send(new ModeratorMessageRequest("behave", new MessageRecipientMode(MessageRecipientMode.TO_USER, bobAtAlice)));
            e = bob.Wait(SOLLAVOEvent.MODERATOR_MESSAGE);
            Assert.Equal("behave", e.GetParam(EventParam.Message));
            // The moderator message reaches its one target, with a sender that has IsAdmin set.
            Assert.True(((User)e.GetParam(EventParam.Sender)).IsAdmin);

            // With TO_ROOM, everyone in the Lobby gets the admin message, the sender included.
            alice.Sfs.Send(new AdminMessageRequest("restart soon", new MessageRecipientMode(MessageRecipientMode.TO_ROOM, lobby)));
            Assert.Equal("restart soon", bob.Wait(SOLLAVOEvent.ADMIN_MESSAGE).GetParam(EventParam.Message));
            Assert.Equal("restart soon", alice.Wait(SOLLAVOEvent.ADMIN_MESSAGE).GetParam(EventParam.Message));

            alice.Sfs.Send(new ObjectMessageRequest(Obj("move", 7)));
            e = bob.Wait(SOLLAVOEvent.OBJECT_MESSAGE);
            // An object message carries its object under the Message param rather than Data.
            Assert.Equal(7, ((ISFSObject)e.GetParam(EventParam.Message)).GetInt("move"));
            Assert.Equal("alice", ((User)e.GetParam(EventParam.Sender)).Name);
        }

        [Fact]
        public void J19_ExtensionRequestSyncAndAsync()
        {
            using StandIn server = new StandIn();
            TestClient c = server.Login("alice");
            Room lobby = c.Join("Lobby");

            // The request names the Lobby, so the response carries that same Room instance along
            // with the echoed params, a = 2.
            c.Sfs.Send(new ExtensionRequest("add", Obj("a", 2), lobby));
            ApiEvent e = c.Wait(SOLLAVOEvent.EXTENSION_RESPONSE);
            Assert.Equal("add", e.GetParam(EventParam.Cmd));
            Assert.Equal(2, ((ISFSObject)e.GetParam(EventParam.ExtParams)).GetInt("a"));
            Assert.Same(lobby, e.GetParam(EventParam.Room));

            // The async variant is sent without a room, and its response has no Room key at all.
            c.Sfs.Send(new ExtensionAsyncRequest("later", Obj("b", 3)));
            e = c.Wait(SOLLAVOEvent.EXTENSION_RESPONSE);
            Assert.Equal("later", e.GetParam(EventParam.Cmd));
            Assert.Equal(3, ((ISFSObject)e.GetParam(EventParam.ExtParams)).GetInt("b"));
            Assert.False(e.Params.ContainsKey(EventParam.Room));
        }

        [Fact]
        public void J20_BanAndUnbanUserFromRoom()
        {
            using StandIn server = new StandIn(s => s.Moderators.Add("mod"));
            // The Moderators list gives this login the right to ban.
            TestClient mod = server.Login("mod");
            TestClient bob = server.Login("bob");
            Room lobby = mod.Join("Lobby");
            bob.Join("Lobby");
            User bobAtMod = (User)mod.Wait(SOLLAVOEvent.USER_ENTER_ROOM).GetParam(EventParam.User);

            // A five-minute ban removes the target from the room: the banned client gets its own
            // USER_EXIT_ROOM with IsItMe set and no joined rooms left, and the moderator sees the
            // same User leave.
            mod.Sfs.Send(new BanUsersFromRoomRequest(bobAtMod, lobby, "out", 5, TimeUnit.MINUTES));
            ApiEvent e = bob.Wait(SOLLAVOEvent.USER_EXIT_ROOM);
            Assert.True(((User)e.GetParam(EventParam.User)).IsItMe);
            Assert.Empty(bob.Sfs.GetJoinedRooms());
            Assert.Same(bobAtMod, mod.Wait(SOLLAVOEvent.USER_EXIT_ROOM).GetParam(EventParam.User));
            Assert.False(lobby.ContainsUser(bobAtMod));

            // A rejoin while the ban is in force fails with ROOM_BANNED.
            bob.Sfs.Send(new JoinRoomRequest("Lobby"));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_BANNED, ErrorCode(bob, SOLLAVOEvent.ROOM_JOIN_ERROR));

            // The unban takes a user name and raises no event, so Sync is needed before the rejoin
            // can be expected to succeed.
            mod.Sfs.Send(new UnbanUsersFromRoomRequest("bob", lobby));
            Sync(mod);
            Assert.Equal("Lobby", bob.Join("Lobby").Name);
            Assert.Equal("bob", ((User)mod.Wait(SOLLAVOEvent.USER_ENTER_ROOM).GetParam(EventParam.User)).Name);
        }

        [Fact]
        public void J21_BuddyList()
        {
            using StandIn server = new StandIn();
            TestClient alice = server.Login("alice");
            TestClient bob = server.Login("bob");

            // Both buddy lists are initialized, and are empty, before any other buddy request is
            // sent.
            foreach (TestClient c in new[] { alice, bob })
            {
                c.Sfs.Send(new InitBuddyListRequest());
                Assert.Empty((IList<Buddy>)c.Wait(SOLLAVOBuddyEvent.BUDDY_LIST_INIT).GetParam(EventParam.BuddyList));
                Assert.True(c.Sfs.BuddyManager.IsInited);
            }

            // Adding a logged-in user gives an online Buddy, and GetBuddyByName returns that same
            // instance, so later checks on bobBuddy see the updates that pushes make.
            alice.Sfs.Send(new AddBuddyRequest("bob"));
            Buddy bobBuddy = (Buddy)alice.Wait(SOLLAVOBuddyEvent.BUDDY_ADD).GetParam(EventParam.Buddy);
            Assert.Equal("bob", bobBuddy.Name);
            Assert.True(bobBuddy.IsOnline);
            Assert.Same(bobBuddy, alice.Sfs.BuddyManager.GetBuddyByName("bob"));
            // The reverse add gives the second client its own Buddy for the first, which is later
            // expected as the sender of the buddy message.
            bob.Sfs.Send(new AddBuddyRequest("alice"));
            Buddy aliceBuddy = (Buddy)bob.Wait(SOLLAVOBuddyEvent.BUDDY_ADD).GetParam(EventParam.Buddy);

            // Going offline raises BUDDY_ONLINE_STATE_CHANGE on the client itself with IsItMe
            // true, and on its buddy with the Buddy object, which moves from OnlineBuddies to
            // OfflineBuddies and back after GoOnlineRequest(true).
            bob.Sfs.Send(new GoOnlineRequest(false));
            Assert.True((bool)bob.Wait(SOLLAVOBuddyEvent.BUDDY_ONLINE_STATE_CHANGE).GetParam(EventParam.IsItMe));
            Assert.False(bob.Sfs.BuddyManager.MyOnlineState);
            ApiEvent e = alice.Wait(SOLLAVOBuddyEvent.BUDDY_ONLINE_STATE_CHANGE);
            Assert.Same(bobBuddy, e.GetParam(EventParam.Buddy));
            Assert.False(bobBuddy.IsOnline);
            Assert.Equal(new[] { "bob" }, alice.Sfs.BuddyManager.OfflineBuddies.Select(b => b.Name));
            bob.Sfs.Send(new GoOnlineRequest(true));
            alice.Wait(SOLLAVOBuddyEvent.BUDDY_ONLINE_STATE_CHANGE);
            Assert.Equal(new[] { "bob" }, alice.Sfs.BuddyManager.OnlineBuddies.Select(b => b.Name));

            // A buddy variable change is flagged IsItMe for the client that made it; its buddy
            // gets ChangedVars, and the value appears on the Buddy it already holds.
            bob.Sfs.Send(new SetBuddyVariablesRequest(new List<BuddyVariable> { new SOLLAVOBuddyVariable("mood", "happy") }));
            Assert.True((bool)bob.Wait(SOLLAVOBuddyEvent.BUDDY_VARIABLES_UPDATE).GetParam(EventParam.IsItMe));
            Assert.Equal("happy", bob.Sfs.BuddyManager.GetMyVariable("mood").StringValue);
            e = alice.Wait(SOLLAVOBuddyEvent.BUDDY_VARIABLES_UPDATE);
            Assert.Equal(new[] { "mood" }, (IList<string>)e.GetParam(EventParam.ChangedVars));
            Assert.Equal("happy", bobBuddy.GetVariable("mood").StringValue);

            // The recipient gets the message tagged with its own Buddy entry for the sender and
            // IsItMe false, and the sender gets an echo with IsItMe true.
            alice.Sfs.Send(new BuddyMessageRequest("hey", bobBuddy));
            e = bob.Wait(SOLLAVOBuddyEvent.BUDDY_MESSAGE);
            Assert.Equal("hey", e.GetParam(EventParam.Message));
            Assert.Same(aliceBuddy, e.GetParam(EventParam.Buddy));
            Assert.False((bool)e.GetParam(EventParam.IsItMe));
            Assert.True((bool)alice.Wait(SOLLAVOBuddyEvent.BUDDY_MESSAGE).GetParam(EventParam.IsItMe));

            // Blocking flips IsBlocked on the existing Buddy; removing that buddy then leaves the
            // list empty.
            alice.Sfs.Send(new BlockBuddyRequest("bob", true));
            Assert.Same(bobBuddy, alice.Wait(SOLLAVOBuddyEvent.BUDDY_BLOCK).GetParam(EventParam.Buddy));
            Assert.True(bobBuddy.IsBlocked);

            alice.Sfs.Send(new RemoveBuddyRequest("bob"));
            Assert.Same(bobBuddy, alice.Wait(SOLLAVOBuddyEvent.BUDDY_REMOVE).GetParam(EventParam.Buddy));
            Assert.False(alice.Sfs.BuddyManager.ContainsBuddy("bob"));
            Assert.Empty(alice.Sfs.BuddyManager.BuddyList);
        }

        [Fact]
        public void J22_InvitationReplyAndQuickJoinGame()
        {
            using StandIn server = new StandIn();
            TestClient alice = server.Login("alice");
            TestClient bob = server.Login("bob");
            alice.Join("Lobby");
            bob.Join("Lobby");
            User bobAtAlice = (User)alice.Wait(SOLLAVOEvent.USER_ENTER_ROOM).GetParam(EventParam.User);

            // The invitation allows 20 seconds for an answer and carries table = 4; the invitee
            // sees these values, with its own MySelf as Invitee.
            alice.Sfs.Send(new InviteUsersRequest(new List<User> { bobAtAlice }, 20, Obj("table", 4)));
            Invitation inv = (Invitation)bob.Wait(SOLLAVOEvent.INVITATION).GetParam(EventParam.Invitation);
            Assert.Equal("alice", inv.Inviter.Name);
            Assert.Same(bob.Sfs.MySelf, inv.Invitee);
            Assert.Equal(20, inv.SecondsForAnswer);
            Assert.Equal(4, inv.Params.GetInt("table"));

            // Accepting with seat = 2 sends that data back to the inviter together with the ACCEPT
            // reply.
            bob.Sfs.Send(new InvitationReplyRequest(inv, InvitationReply.ACCEPT, Obj("seat", 2)));
            ApiEvent e = alice.Wait(SOLLAVOEvent.INVITATION_REPLY);
            Assert.Equal("bob", ((User)e.GetParam(EventParam.Invitee)).Name);
            Assert.Equal(InvitationReply.ACCEPT, e.GetParam(EventParam.Reply));
            Assert.Equal(2, ((ISFSObject)e.GetParam(EventParam.Data)).GetInt("seat"));

            // A second reply to the same invitation gets INVITATION_NOT_FOUND, since the
            // invitation is no longer found after the first reply.
            bob.Sfs.Send(new InvitationReplyRequest(inv, InvitationReply.REFUSE));
            Assert.Equal((short)SOLLAVOErrorCode.INVITATION_NOT_FOUND, ErrorCode(bob, SOLLAVOEvent.INVITATION_REPLY_ERROR));

            // Quick join with a null expression searches the games group and joins Game 1 as a
            // player, next to the Lobby already joined, which makes two joined rooms.
            bob.Sfs.Send(new QuickJoinGameRequest(null, new List<string> { "games" }));
            Room game = (Room)bob.Wait(SOLLAVOEvent.ROOM_JOIN).GetParam(EventParam.Room);
            Assert.Equal("Game 1", game.Name);
            Assert.True(game.IsGame);
            Assert.True(bob.Sfs.MySelf.IsPlayerInRoom(game));
            Assert.Equal(2, bob.Sfs.GetJoinedRooms().Count);

            // The default group holds no game room, so quick join reports ROOM_NOT_FOUND.
            bob.Sfs.Send(new QuickJoinGameRequest(null, new List<string> { "default" }));
            Assert.Equal((short)SOLLAVOErrorCode.ROOM_NOT_FOUND, ErrorCode(bob, SOLLAVOEvent.ROOM_JOIN_ERROR));
        }

        [Fact]
        public void J23_ProximityListAndMMOItemVariables()
        {
            using StandIn server = new StandIn();
            TestClient alice = server.Login("alice");
            TestClient bob = server.Login("bob");
            MMORoom square = (MMORoom)alice.Join("MMO Square");
            MMORoom bobsSquare = (MMORoom)bob.Join("MMO Square");

            // At the origin, with no other user placed yet, the proximity update adds no users but
            // does add item 1, which the MMORoom then holds.
            alice.Sfs.Send(new SetUserPositionRequest(new Vec3D(0, 0, 0)));
            ApiEvent e = alice.Wait(SOLLAVOEvent.PROXIMITY_LIST_UPDATE);
            Assert.Empty((List<User>)e.GetParam(EventParam.AddedUsers));
            Assert.Equal(new[] { 1 }, ((List<IMMOItem>)e.GetParam(EventParam.AddedItems)).Select(i => i.Id));
            Assert.NotNull(square.GetMMOItem(1));

            // Once the second client is placed at (5, 5, 0), each client gets the other as an
            // added user whose AOIEntryPoint is the other's position, X 0 on one side and X 5 on
            // the other.
            bob.Sfs.Send(new SetUserPositionRequest(new Vec3D(5, 5, 0)));
            e = bob.Wait(SOLLAVOEvent.PROXIMITY_LIST_UPDATE);
            Assert.Equal(new[] { "alice" }, ((List<User>)e.GetParam(EventParam.AddedUsers)).Select(u => u.Name));
            Assert.Equal(0, ((List<User>)e.GetParam(EventParam.AddedUsers))[0].AOIEntryPoint.X);
            e = alice.Wait(SOLLAVOEvent.PROXIMITY_LIST_UPDATE);
            User bobAtAlice = ((List<User>)e.GetParam(EventParam.AddedUsers)).Single();
            Assert.Equal("bob", bobAtAlice.Name);
            Assert.Equal(5, bobAtAlice.AOIEntryPoint.X);
            Assert.True(square.ContainsUser(bobAtAlice));

            // Item variables are set through a raw extension command whose params use the
            // SetMMOItemVariablesRequest keys: the room id, item id 1 and an array of serialized
            // variables.
            ISFSArray vars = SOLLAVOArray.NewInstance();
            vars.AddSOLLAVOArray(new MMOItemVariable("hp", 42, VariableType.INT).ToSOLLAVOArray());
            ISFSObject p = Obj(SetMMOItemVariablesRequest.KEY_ROOM_ID, square.Id);
            p.PutInt(SetMMOItemVariablesRequest.KEY_ITEM_ID, 1);
            p.PutSOLLAVOArray(SetMMOItemVariablesRequest.KEY_VAR_LIST, vars);
            alice.Sfs.Send(new ExtensionRequest(GameServer.SetItemVariablesCommand, p));

            // Each client gets the update on its own MMORoom, and the event's MMOItem is the same
            // instance that room returns.
            foreach ((TestClient c, MMORoom room) in new[] { (alice, square), (bob, bobsSquare) })
            {
                e = c.Wait(SOLLAVOEvent.MMOITEM_VARIABLES_UPDATE);
                Assert.Equal(new[] { "hp" }, (List<string>)e.GetParam(EventParam.ChangedVars));
                Assert.Same(room.GetMMOItem(1), e.GetParam(EventParam.MMOItem));
                Assert.Equal(42, room.GetMMOItem(1).GetVariable("hp").IntValue);
            }
        }

        [Fact]
        public void J25_ClusterJoinOrCreate()
        {
            using StandIn lobby = new StandIn();
            // The game server sits where the lobby sends clients; its user list lacks alice.
            using StandIn game = new StandIn(s => { s.Host = lobby.Settings.GameServerHost; s.TcpPort = lobby.Settings.TcpPort; s.Users["bob"] = "pw"; });
            // The lobby's user list accepts this name, while the game server's list only contains
            // another user.
            TestClient c = lobby.Login("alice");

            // Join-or-create does not join here; it raises CONNECTION_REQUIRED with the game
            // server's ConfigData and the user name and password to log in there.
            c.Sfs.Send(new ClusterJoinOrCreateRequest(null, new List<string> { "games" }, new RoomSettings("Match")));
            ApiEvent e = c.Wait(ClusterEvent.CONNECTION_REQUIRED);
            TestClient g = game.Connect((ConfigData)e.GetParam(EventParam.ClusterConfigData));
            // Logging in with the plain name fails with LOGIN_BAD_USER_NAME because the game
            // server does not list it; the credentials from the event succeed, and the client ends
            // up in Game 1 without sending a join.
            g.Sfs.Send(new LoginRequest("alice", "not the token"));
            Assert.Equal((short)SOLLAVOErrorCode.LOGIN_BAD_USER_NAME, ErrorCode(g, SOLLAVOEvent.LOGIN_ERROR));
            g.Sfs.Send(new LoginRequest((string)e.GetParam(EventParam.ClusterUserName), (string)e.GetParam(EventParam.ClusterPassword)));
            g.Wait(SOLLAVOEvent.LOGIN);
            Assert.Equal("Game 1", ((Room)g.Wait(SOLLAVOEvent.ROOM_JOIN).GetParam(EventParam.Room)).Name);

            // No game room in the group and the room to create exists already.
            c.Sfs.Send(new ClusterJoinOrCreateRequest(null, new List<string> { "default" }, new RoomSettings("Lobby")));
            c.Wait(ClusterEvent.LOAD_BALANCER_ERROR);
        }
    }
}
