using System.Collections.Generic;
using Xunit;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Tests
{
    /// <summary>
    /// The entity array layouts documented on each FromSOLLAVOArray, read into the right members.
    /// </summary>
    public class EntityArrayTests
    {
        private static ISFSArray Var(string name, VariableType type, SOLLAVODataWrapper value, params bool[] flags)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddShortString(name);
            a.AddByte((byte)type);
            a.Add(value);
            foreach (bool f in flags)
                a.AddBool(f);
            return a;
        }

        private static ISFSArray List(params ISFSArray[] items)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            foreach (ISFSArray i in items)
                a.AddSOLLAVOArray(i);
            return a;
        }

        private static ISFSArray Room(int id, bool isMMO)
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(id);
            a.AddShortString("Lobby");
            a.AddShortString("games");
            a.AddBool(true);
            a.AddBool(false);
            a.AddBool(true);
            a.AddShort(3);
            a.AddShort(10);
            a.Add(new SOLLAVODataWrapper(SOLLAVODataType.SOLLAVO_ARRAY,
                List(Var("topic", VariableType.STRING, new SOLLAVODataWrapper(SOLLAVODataType.SHORT_STRING, "chess"), true, false))));
            a.AddShort(2);
            a.AddShort(5);
            a.AddBool(true);
            a.AddBool(isMMO);
            return a;
        }

        [Fact]
        public void RoomArray_FillsMembers_AndFlagSelectsMMORoom()
        {
            SOLLAVORoom room = SOLLAVORoom.FromSOLLAVOArray(Room(7, false));

            Assert.IsNotType<MMORoom>(room);
            Assert.Equal(7, room.Id);
            Assert.Equal("Lobby", room.Name);
            Assert.Equal("games", room.GroupId);
            Assert.True(room.IsGame);
            Assert.False(room.IsHidden);
            Assert.True(room.IsPasswordProtected);
            Assert.Equal(3, room.UserCount);
            Assert.Equal(10, room.MaxUsers);
            Assert.Equal(2, room.SpectatorCount);
            Assert.Equal(5, room.MaxSpectators);
            Assert.Equal(15, room.Capacity);
            Assert.True(room.IsAudioStreamingAllowed);
            Assert.Equal("chess", room.GetVariable("topic").StringValue);
            Assert.True(room.GetVariable("topic").IsPrivate);

            Assert.IsType<MMORoom>(SOLLAVORoom.FromSOLLAVOArray(Room(8, true)));
        }

        [Fact]
        public void UserArray_FillsMembers_PlayerIdPerRoom()
        {
            SOLLAVORoom room = SOLLAVORoom.FromSOLLAVOArray(Room(7, false));

            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(42);
            a.AddShortString("bob");
            a.AddShort((short)UserPrivileges.MODERATOR);
            a.AddShort(2);
            a.AddSOLLAVOArray(List(Var("score", VariableType.INT, new SOLLAVODataWrapper(SOLLAVODataType.INT, 12), true)));
            a.AddIntArray(new List<int> { 1, 2, 3 });

            SOLLAVOUser user = SOLLAVOUser.FromSOLLAVOArray(a);

            Assert.Equal(42, user.Id);
            Assert.Equal("bob", user.Name);
            Assert.False(user.IsItMe);
            Assert.True(user.IsModerator);
            Assert.False(user.IsAdmin);
            Assert.Equal(12, user.GetVariable("score").IntValue);
            Assert.True(user.GetVariable("score").IsPrivate);

            // -1 is a spectator; leaving the room drops its player id
            user.SetPlayerId(-1, room);
            room.AddUser(user);
            Assert.True(user.IsSpectatorInRoom(room));
            Assert.Single(room.SpectatorList);
            Assert.Same(user, room.GetUserByName("bob"));
            room.RemoveUser(user);
            Assert.False(user.IsJoinedInRoom(room));
            Assert.Equal(0, user.GetPlayerId(room));
        }

        [Fact]
        public void BuddyArray_FillsMembers_AndReservedVariablesDriveOnlineStateNickname()
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(5);
            a.AddShortString("alice");
            a.AddBool(true);
            a.AddSOLLAVOArray(List(
                Var(ReservedBuddyVariables.BV_ONLINE, VariableType.BOOL, new SOLLAVODataWrapper(SOLLAVODataType.BOOL, true)),
                Var(ReservedBuddyVariables.BV_NICKNAME, VariableType.STRING, new SOLLAVODataWrapper(SOLLAVODataType.SHORT_STRING, "Al"), true),
                Var(ReservedBuddyVariables.BV_STATE, VariableType.STRING, new SOLLAVODataWrapper(SOLLAVODataType.SHORT_STRING, "Away"), false)));
            a.AddBool(true);

            SOLLAVOBuddy buddy = SOLLAVOBuddy.FromSOLLAVOArray(a);

            Assert.Equal(5, buddy.Id);
            Assert.Equal("alice", buddy.Name);
            Assert.True(buddy.IsBlocked);
            Assert.True(buddy.IsTemp);
            Assert.True(buddy.IsOnline);
            Assert.Equal("Away", buddy.State);
            Assert.Equal("Al", buddy.DisplayName);
            Assert.Single(buddy.GetOfflineVariables());

            // Leaving the server clears the volatile variables only
            buddy.SetVariable(new SOLLAVOBuddyVariable(ReservedBuddyVariables.BV_ONLINE, false));
            Assert.False(buddy.IsOnline);
            buddy.ClearVolatileVariables();
            Assert.Equal(new[] { ReservedBuddyVariables.BV_NICKNAME }, buddy.GetVariables().Select(v => v.Name));
        }

        [Fact]
        public void MMOItemArray_FillsMembers()
        {
            ISFSArray a = SOLLAVOArray.NewInstance();
            a.AddInt(11);
            a.AddSOLLAVOArray(List(Var("hp", VariableType.SHORT, new SOLLAVODataWrapper(SOLLAVODataType.SHORT, (short)30))));
            a.AddFloatArray(new List<float> { 1.5f, 0f, -2f });

            MMOItem item = MMOItem.FromSOLLAVOArray(a);
            MMORoom room = (MMORoom)SOLLAVORoom.FromSOLLAVOArray(Room(8, true));
            room.AddMMOItem(item);

            Assert.Same(item, room.GetMMOItem(11));
            Assert.Equal((short)30, item.GetVariable("hp").ShortValue);

            room.RemoveMMOItem(11);
            Assert.Null(room.GetMMOItem(11));
        }

        [Fact]
        public void VariableArrays_ReadTypeValueAndOptionalFlags_AndNullDeletes()
        {
            ISFSObject obj = new SOLLAVOObject();
            RoomVariable rv = SOLLAVORoomVariable.FromSOLLAVOArray(
                Var("cfg", VariableType.OBJECT, new SOLLAVODataWrapper(SOLLAVODataType.SOLLAVO_OBJECT, obj), false, true));
            UserVariable uv = SOLLAVOUserVariable.FromSOLLAVOArray(
                Var("n", VariableType.LONG, new SOLLAVODataWrapper(SOLLAVODataType.LONG, 9L)));
            BuddyVariable bv = SOLLAVOBuddyVariable.FromSOLLAVOArray(
                Var("b", VariableType.DOUBLE, new SOLLAVODataWrapper(SOLLAVODataType.DOUBLE, 0.5), true));
            IMMOItemVariable mv = MMOItemVariable.FromSOLLAVOArray(
                Var("m", VariableType.NULL, new SOLLAVODataWrapper(SOLLAVODataType.NULL, null)));

            Assert.Equal(("cfg", VariableType.OBJECT, false, true), (rv.Name, rv.Type.Value, rv.IsPrivate, rv.IsPersistent));
            Assert.Same(obj, rv.SOLLAVOObjectValue);
            Assert.Equal((9L, false), (uv.LongValue.Value, uv.IsPrivate));
            Assert.Equal((0.5, true), (bv.DoubleValue.Value, bv.IsOffline));
            Assert.True(mv.IsNull);

            SOLLAVOUser user = new SOLLAVOUser(1, "me", true);
            user.SetVariable(uv);
            user.SetVariable(SOLLAVOUserVariable.FromSOLLAVOArray(Var("n", VariableType.NULL, new SOLLAVODataWrapper(SOLLAVODataType.NULL, null))));
            Assert.False(user.ContainsVariable("n"));
        }
    }
}
