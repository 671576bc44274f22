using Xunit;
using Zaltara.Client;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;

namespace ZaltaraClient.Tests
{
    /// <summary>The rules of the entities and their managers that no job reaches through the stand-in.</summary>
    public class EntityRuleTests
    {
        private static ISFSArray RoomArr(int id, string name, string group, bool hidden = false)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(id);
            a.AddShortString(name);
            a.AddShortString(group);
            a.AddBool(false);
            a.AddBool(hidden);
            a.AddBool(false);
            a.AddShort(0);
            a.AddShort(10);
            a.AddSOLLAVOArray(SOLLAVOArray.NewInstance());
            a.AddShort(0);
            a.AddShort(0);
            a.AddBool(false);
            a.AddBool(false);
            return a;
        }

        private static ISFSArray List(params ISFSArray[] items)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            foreach (ISFSArray item in items)
                a.AddSOLLAVOArray(item);
            return a;
        }

        private static ISFSArray UserArr(int id, string name, short playerId)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(id);
            a.AddShortString(name);
            a.AddShort(1);
            a.AddShort(playerId);
            a.AddSOLLAVOArray(SOLLAVOArray.NewInstance());
            return a;
        }

        [Fact]
        public void HiddenRoomsAreNotCountedAndJoinedRoomsOutliveTheirGroup()
        {
            var rm = new ElneRen().BaseRoomManager;

            // Hidden rooms are held but not counted.
            rm.UpdateRoomList(List(RoomArr(1, "Lobby", "default"), RoomArr(2, "Bar", "default", hidden: true)));
            Assert.Equal(2, rm.GetRoomListFromGroup("default").Count);
            Assert.Equal(1, rm.RoomCount);
            ((BaseRoom)rm.GetRoomById(1)).IsJoined = true;

            // A joined room of an unsubscribed group is held unmanaged, outside any group list.
            var game = new SOLLAVORoom(3, "Game", "games");
            rm.AddRoom(game, rm.ContainsGroup(game.GroupId));
            game.IsJoined = true;
            Assert.False(rm.ContainsGroup("games"));
            Assert.False(game.IsManaged);
            Assert.Empty(rm.GetRoomListFromGroup("games"));
            Assert.Equal(2, rm.GetJoinedRooms().Count);

            // Subscribing later keeps the held (joined) object and files it in its group.
            rm.AddGroup("games");
            rm.UpdateRoomList(List(RoomArr(3, "Game", "games")));
            Assert.Same(game, rm.GetRoomById(3));
            Assert.True(game.IsManaged);

            // Unsubscribing drops the group's rooms except the joined one, which turns unmanaged.
            rm.RemoveGroup("default");
            Assert.False(rm.ContainsGroup("default"));
            Assert.False(rm.ContainsRoom(2));
            Assert.True(rm.ContainsRoom(1));
            Assert.False(((BaseRoom)rm.GetRoomById(1)).IsManaged);
        }

        [Fact]
        public void UsersStayUntilTheyLeaveTheirLastRoom()
        {
            var sollavo = new ElneRen();
            var rm = sollavo.BaseRoomManager;
            var um = (SOLLAVOGlobalUserManager)sollavo.BaseUserManager;
            var a = new SOLLAVORoom(1, "A", "default");
            var b = new SOLLAVORoom(2, "B", "default");
            rm.AddRoom(a);
            rm.AddRoom(b);

            // One object per user id, with a player id per room.
            BaseUser u = um.GetOrCreateUser(UserArr(7, "bob", 1), a);
            a.AddUser(u);
            Assert.Same(u, um.GetOrCreateUser(UserArr(7, "bob", -1), b));
            b.AddUser(u);
            Assert.Equal(1, u.GetPlayerId(a));
            Assert.True(u.IsSpectatorInRoom(b));
            Assert.Equal(2, rm.GetUserRooms(u).Count);

            // Leaving a room drops its player id; the user stays while in another room.
            a.RemoveUser(u);
            um.RemoveUser(u);
            Assert.Equal(0, u.GetPlayerId(a));
            Assert.Same(u, um.GetUserByName("bob"));

            b.RemoveUser(u);
            um.RemoveUser(u);
            Assert.False(um.ContainsUserId(7));

            // The current user stays after leaving its last room.
            var me = new SOLLAVOUser(9, "me", true);
            um.AddUser(me);
            um.RemoveUser(me);
            Assert.Same(me, um.GetOrCreateUser(UserArr(9, "me", 1), a));
        }

        [Fact]
        public void BuddyIdChangesOnlineStateDefaultAndClearAll()
        {
            var bm = new ElneRen().BaseBuddyManager;
            var ben = new SOLLAVOBuddy(2, "ben", false, false);
            bm.AddBuddy(ben);

            // A buddy's id can change (GoOnline refreshes it); lookup by id follows it.
            ben.Id = 20;
            Assert.Same(ben, bm.GetBuddyById(20));
            Assert.Null(bm.GetBuddyById(2));

            // My online state: off before init, on by default after.
            Assert.False(bm.MyOnlineState);
            bm.BuddyStates = new List<string> { "Away" };
            bm.IsInited = true;
            Assert.True(bm.MyOnlineState);

            // A new init clears buddies and my variables but keeps the states.
            bm.ClearAll();
            Assert.Empty(bm.BuddyList);
            Assert.Empty(bm.GetMyVariables());
            Assert.Equal(new[] { "Away" }, bm.BuddyStates);
        }

        [Fact]
        public void NullVariableDeletesAndOfflineBuddyVariablesSurviveLeaving()
        {
            var user = new SOLLAVOUser(1, "me", true);
            user.SetVariable(new SOLLAVOUserVariable("n", 9L));
            user.SetVariable(new SOLLAVOUserVariable("n", null));
            Assert.False(user.ContainsVariable("n"));

            var buddy = new SOLLAVOBuddy(5, "alice", false, false);
            buddy.SetVariable(new SOLLAVOBuddyVariable(ReservedBuddyVariables.BV_NICKNAME, "Al") { IsOffline = true });
            buddy.SetVariable(new SOLLAVOBuddyVariable("mood", "happy"));
            buddy.ClearVolatileVariables();
            Assert.Equal(new[] { ReservedBuddyVariables.BV_NICKNAME }, buddy.GetVariables().Select(v => v.Name));
        }
    }
}
