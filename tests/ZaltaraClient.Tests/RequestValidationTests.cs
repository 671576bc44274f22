/*
 * Tests request validation and encoding offline: each request is checked against a fresh ElneRen
 * whose state (last joined room, config zone, MySelf, buddy manager) the test sets directly, with
 * no server. Errors turns a failed Validate into its list of problems, so a test can count them;
 * Sent runs Validate then Execute and reads the message body a request builds.
 */
using System.Collections.Generic;
using Xunit;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Buddylist;
using Zaltara.Client.Requests.MMO;
using Zaltara.Client.Util;

namespace Zaltara.Client.Tests
{
    public class RequestValidationTests
    {
        /// <summary>
        /// The problems Validate reports in its one exception; empty when it passes.
        /// </summary>
        private static ICollection<string> Errors(BaseRequest request, ElneRen sollavo)
        {
            // Only SOLLAVOValidationException is caught; any other exception from Validate still
            // fails the test.
            try
            {
                request.Validate(sollavo);
                return new List<string>();
            }
            catch (SOLLAVOValidationException e)
            {
                return e.Errors;
            }
        }

        /// <summary>
        /// Validate throws on a bad request, so a test using this fails there rather than reading
        /// half-built content; Execute must come after it to fill Request.Content.
        /// </summary>
        private static ISFSObject Sent(BaseRequest request, ElneRen sollavo)
        {
            request.Validate(sollavo);
            request.Execute(sollavo);
            return (ISFSObject)request.Request.Content;
        }

        [Fact]
        public void RoomRequestsReportEveryProblemAtOnce()
        {
            var sollavo = new ElneRen();

            Assert.Single(Errors(new JoinRoomRequest((Room)null), sollavo));
            // Id 0 counts as a valid room id here, unlike a null Room.
            Assert.Empty(Errors(new JoinRoomRequest(0), sollavo));

            var settings = new RoomSettings("") { MaxUsers = 0, MaxSpectators = -1 };
            // Empty name, zero MaxUsers and negative MaxSpectators are each reported, so one
            // exception carries three errors.
            Assert.Equal(3, Errors(new CreateRoomRequest(settings), sollavo).Count);
            Assert.Single(Errors(new CreateRoomRequest(null), sollavo));

            // Without a room argument the last joined room is the target.
            Assert.Single(Errors(new LeaveRoomRequest(), sollavo));
            // Setting the client's last joined room is enough to give the argument-less leave a
            // target.
            sollavo.LastJoinedRoom = new SOLLAVORoom(1, "Lobby", "default");
            Assert.Empty(Errors(new LeaveRoomRequest(), sollavo));

            // A position can only be set in an MMO room.
            Assert.Single(Errors(new SetUserPositionRequest(new Vec3D(1, 2, 3)), sollavo));
            Assert.Empty(Errors(new SetUserPositionRequest(new Vec3D(1, 2, 3), new MMORoom(2, "World", "default")), sollavo));

            Assert.Single(Errors(new SetUserVariablesRequest(new List<UserVariable>()), sollavo));
            Assert.Single(Errors(new SubscribeRoomGroupRequest(""), sollavo));
            Assert.Single(Errors(new QuickJoinGameRequest(null, new List<string>()), sollavo));
            Assert.Single(Errors(new FindRoomsRequest(null), sollavo));
        }

        [Fact]
        public void MessagesNeedTheirRecipientAndText()
        {
            var sollavo = new ElneRen();

            Assert.Single(Errors(new PrivateMessageRequest("hi", -1), sollavo));
            Assert.Single(Errors(new PrivateMessageRequest("", 5), sollavo));
            Assert.Single(Errors(new ModeratorMessageRequest("hi", new MessageRecipientMode(MessageRecipientMode.TO_ROOM, "not a room")), sollavo));
            // A zone-wide recipient needs no target object, whereas a room recipient given a
            // string fails above.
            Assert.Empty(Errors(new AdminMessageRequest("hi", new MessageRecipientMode(MessageRecipientMode.TO_ZONE, null)), sollavo));
        }

        [Fact]
        public void SessionRulesAreChecked()
        {
            var sollavo = new ElneRen();

            Assert.Single(Errors(new LogoutRequest(), sollavo));
            // No zone in the request nor in the config.
            Assert.Single(Errors(new LoginRequest("bob"), sollavo));

            sollavo.Config.Zone = "Z";
            Assert.Empty(Errors(new LoginRequest("bob"), sollavo));
            sollavo.MySelf = new SOLLAVOUser(1, "bob", true);
            // Once MySelf is set the client counts as logged in: a second login is refused and
            // logout becomes valid.
            Assert.Single(Errors(new LoginRequest("bob"), sollavo));
            Assert.Empty(Errors(new LogoutRequest(), sollavo));

            // Buddy requests wait for the buddy list.
            Assert.Single(Errors(new GoOnlineRequest(true), sollavo));
            sollavo.BaseBuddyManager.IsInited = true;
            Assert.Empty(Errors(new GoOnlineRequest(true), sollavo));
        }

        [Fact]
        public void MatchExpressionIsSentAsOneArrayPerConditionInOrder()
        {
            // Three conditions chained left to right, so the encoded array keeps this order.
            var expr = new MatchExpression("level", NumberMatch.GREATER_THAN, 2)
                .And("open", BoolMatch.EQUALS, true)
                .Or("name", StringMatch.STARTS_WITH, "Pro");

            ISFSArray sent = Sent(new FindRoomsRequest(expr), new ElneRen()).GetSOLLAVOArray(FindRoomsRequest.KEY_EXPRESSION);

            Assert.Equal(3, sent.Size());
            ISFSArray first = sent.GetSOLLAVOArray(0);
            // The first condition has four entries: property name, a type byte, operator symbol
            // and value; it has no joining operator.
            Assert.Equal(4, first.Size());
            Assert.Equal("level", first.GetString(0));
            Assert.Equal(1, first.GetByte(1));
            Assert.Equal(">", first.GetString(2));
            // The integer 2 is sent as a double.
            Assert.Equal(2.0, first.GetDouble(3));
            // Later conditions gain a fifth entry naming the operator that joins them to the
            // previous one.
            Assert.Equal("AND", sent.GetSOLLAVOArray(1).GetString(4));
            Assert.True(sent.GetSOLLAVOArray(1).GetBool(3));
            Assert.Equal("OR", sent.GetSOLLAVOArray(2).GetString(4));
            Assert.Equal("startsWith", sent.GetSOLLAVOArray(2).GetString(2));
        }
    }
}
