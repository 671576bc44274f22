// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.Buddylist;

namespace Zaltara.Server
{
    /// <summary>
    /// Buddy lists: init, add, remove, block, online state and buddy variables. A user counts as
    /// online for its buddies once it has initialised its own list and while its online state is on.
    /// </summary>
    public sealed partial class GameServer
    {
        private static readonly string[] BuddyStates = { "Available", "Away", "Occupied" };

        private void RegisterBuddyHandlers()
        {
            On(0, BaseRequest.InitBuddyList, OnInitBuddyList);
            On(0, BaseRequest.AddBuddy, OnAddBuddy);
            On(0, BaseRequest.RemoveBuddy, OnRemoveBuddy);
            On(0, BaseRequest.BlockBuddy, OnBlockBuddy);
            On(0, BaseRequest.GoOnline, OnGoOnline);
            On(0, BaseRequest.SetBuddyVariables, OnSetBuddyVariables);
        }

        private void OnInitBuddyList(Session s, Frame f)
        {
            ZoneUser me = s.User;
            me.BuddyListInited = true;

            ISFSArray list = SOLLAVOArray.NewInstance();

            foreach (string name in me.Buddies.Keys)
                list.AddSOLLAVOArray(BuddyArray(me, name));

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(InitBuddyListRequest.KEY_BLIST, list);
            o.PutSOLLAVOArray(InitBuddyListRequest.KEY_MY_VARS, BuddyVars(me));
            o.PutShortStringArray(InitBuddyListRequest.KEY_BUDDY_STATES, BuddyStates);
            Reply(s, f, BaseRequest.InitBuddyList, o);

            if (me.BuddyOnline)
                NotifyBuddiesOfState(me, BuddyOnlineState.ONLINE);
        }

        /// <summary>True, after answering the error, when the sender has not initialised its buddy list.</summary>
        private bool BuddyListNotInited(Session s, Frame f)
        {
            if (!s.User.BuddyListInited)
                Reply(s, f, f.Action, Error(SOLLAVOErrorCode.BUDDY_LIST_NOT_INITED));

            return !s.User.BuddyListInited;
        }

        private void OnAddBuddy(Session s, Frame f)
        {
            string name = f.Params.GetString(AddBuddyRequest.KEY_BUDDY_NAME);

            if (BuddyListNotInited(s, f))
                return;

            if (s.User.Buddies.ContainsKey(name))
                Reply(s, f, BaseRequest.AddBuddy, Error(SOLLAVOErrorCode.BUDDY_ALREADY_IN_LIST, name));
            else
            {
                s.User.Buddies[name] = false;
                ISFSObject o = SOLLAVOObject.NewInstance();
                // The client reads the new buddy's array under the name key.
                o.PutSOLLAVOArray(AddBuddyRequest.KEY_BUDDY_NAME, BuddyArray(s.User, name));
                Reply(s, f, BaseRequest.AddBuddy, o);
            }
        }

        private void OnRemoveBuddy(Session s, Frame f)
        {
            string name = f.Params.GetString(RemoveBuddyRequest.KEY_BUDDY_NAME);

            if (BuddyListNotInited(s, f))
                return;

            if (!s.User.Buddies.Remove(name))
            {
                Reply(s, f, BaseRequest.RemoveBuddy, Error(SOLLAVOErrorCode.BUDDY_NOT_FOUND, name));
                return;
            }

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(RemoveBuddyRequest.KEY_BUDDY_NAME, name);
            Reply(s, f, BaseRequest.RemoveBuddy, o);
        }

        private void OnBlockBuddy(Session s, Frame f)
        {
            string name = f.Params.GetString(BlockBuddyRequest.KEY_BUDDY_NAME);

            if (BuddyListNotInited(s, f))
                return;

            if (!s.User.Buddies.ContainsKey(name))
            {
                Reply(s, f, BaseRequest.BlockBuddy, Error(SOLLAVOErrorCode.BUDDY_NOT_FOUND, name));
                return;
            }

            bool blocked = f.Params.GetBool(BlockBuddyRequest.KEY_BUDDY_BLOCK_STATE) == true;
            s.User.Buddies[name] = blocked;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(BlockBuddyRequest.KEY_BUDDY_NAME, name);
            o.PutBool(BlockBuddyRequest.KEY_BUDDY_BLOCK_STATE, blocked);
            Reply(s, f, BaseRequest.BlockBuddy, o);
        }

        /// <summary>The sender's new online state, to itself and to the users who have it as a buddy.</summary>
        private void OnGoOnline(Session s, Frame f)
        {
            if (BuddyListNotInited(s, f))
                return;

            s.User.BuddyOnline = f.Params.GetBool(GoOnlineRequest.KEY_ONLINE) == true;
            int state = s.User.BuddyOnline ? BuddyOnlineState.ONLINE : BuddyOnlineState.OFFLINE;
            Reply(s, f, BaseRequest.GoOnline, OnlineStateObject(s.User, state));
            NotifyBuddiesOfState(s.User, state);
        }

        private static ISFSObject OnlineStateObject(ZoneUser user, int state)
        {
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(GoOnlineRequest.KEY_BUDDY_NAME, user.Name);
            o.PutByte(GoOnlineRequest.KEY_ONLINE, (byte)state);
            o.PutInt(GoOnlineRequest.KEY_BUDDY_ID, user.Id);
            return o;
        }

        /// <summary>Tells the users who have this user in their initialised buddy list its state.</summary>
        private void NotifyBuddiesOfState(ZoneUser user, int state)
        {
            if (!user.BuddyListInited)
                return;

            foreach (ZoneUser u in BuddyWatchers(user))
                u.Send(0, BaseRequest.GoOnline, OnlineStateObject(user, state));
        }

        private IEnumerable<ZoneUser> BuddyWatchers(ZoneUser user)
        {
            return Zone.Users.Values.Where(u => u != user && u.BuddyListInited && u.Buddies.ContainsKey(user.Name)).ToList();
        }

        /// <summary>Stores the sender's buddy variables; its buddies get them while it is online.</summary>
        private void OnSetBuddyVariables(Session s, Frame f)
        {
            if (BuddyListNotInited(s, f))
                return;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(SetBuddyVariablesRequest.KEY_BUDDY_NAME, s.User.Name);
            o.PutSOLLAVOArray(SetBuddyVariablesRequest.KEY_BUDDY_VARS, ApplyVars(s.User.BuddyVariables, f.Params.GetSOLLAVOArray(SetBuddyVariablesRequest.KEY_BUDDY_VARS)));
            Reply(s, f, BaseRequest.SetBuddyVariables, o);

            if (s.User.BuddyOnline)
            {
                foreach (ZoneUser u in BuddyWatchers(s.User))
                    u.Send(0, BaseRequest.SetBuddyVariables, o);
            }
        }
    }
}
