// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Requests.MMO;

namespace Zaltara.Server
{
    /// <summary>Room and user variables, the generic messages and the extension calls.</summary>
    public sealed partial class GameServer
    {
        /// <summary>
        /// The extension command that sets MMO item variables, as a server extension would: its
        /// params hold SetMMOItemVariablesRequest's keys (room id, item id, variable arrays).
        /// </summary>
        public const string SetItemVariablesCommand = "SetMMOItemVariables";

        private void RegisterVariableHandlers()
        {
            On(0, BaseRequest.SetRoomVariables, OnSetRoomVariables);
            On(0, BaseRequest.SetUserVariables, OnSetUserVariables);
        }

        private void RegisterMessageHandlers()
        {
            On(0, BaseRequest.GenericMessage, OnGenericMessage);
            On(1, 0, OnExtension);
        }

        /// <summary>Stores the variables of a room the sender is in and pushes them to whoever sees the room.</summary>
        private void OnSetRoomVariables(Session s, Frame f)
        {
            ZoneRoom room = Zone.RoomById(f.Params.GetInt(SetRoomVariablesRequest.KEY_VAR_ROOM) ?? -1);

            if (room == null || !room.Users.Contains(s.User))
                return;

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutInt(SetRoomVariablesRequest.KEY_VAR_ROOM, room.Id);
            o.PutSOLLAVOArray(SetRoomVariablesRequest.KEY_VAR_LIST, ApplyVars(room.Variables, f.Params.GetSOLLAVOArray(SetRoomVariablesRequest.KEY_VAR_LIST)));
            PushRoomChange(room, BaseRequest.SetRoomVariables, o);
        }

        /// <summary>
        /// Stores the sender's variables and pushes them to the sender and to the users of its
        /// rooms; private variables go to the sender only.
        /// </summary>
        private void OnSetUserVariables(Session s, Frame f)
        {
            ISFSArray changed = ApplyVars(s.User.Variables, f.Params.GetSOLLAVOArray(SetUserVariablesRequest.KEY_VAR_LIST));

            foreach (ZoneUser u in s.User.Rooms.SelectMany(r => r.Users).Append(s.User).Distinct().ToList())
            {
                ISFSArray visible = u == s.User ? changed : VarArray(Enumerable.Range(0, changed.Size()).Select(changed.GetSOLLAVOArray).Where(v => !IsFlagSet(v, 3)));
                ISFSObject o = SOLLAVOObject.NewInstance();
                o.PutInt(SetUserVariablesRequest.KEY_USER, s.User.Id);
                o.PutSOLLAVOArray(SetUserVariablesRequest.KEY_VAR_LIST, visible);
                u.Send(0, BaseRequest.SetUserVariables, o);
            }
        }

        /// <summary>Relays a public, private, buddy, moderator, admin or object message to its recipients.</summary>
        private void OnGenericMessage(Session s, Frame f)
        {
            ISFSObject p = f.Params;
            ZoneUser sender = s.User;
            int type = p.GetByte(GenericMessageRequest.KEY_MESSAGE_TYPE).Value;
            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutByte(GenericMessageRequest.KEY_MESSAGE_TYPE, (byte)type);
            o.PutInt(GenericMessageRequest.KEY_USER_ID, sender.Id);

            if (p.ContainsKey(GenericMessageRequest.KEY_MESSAGE))
                o.PutString(GenericMessageRequest.KEY_MESSAGE, p.GetString(GenericMessageRequest.KEY_MESSAGE));

            if (p.ContainsKey(GenericMessageRequest.KEY_XTRA_PARAMS))
                o.PutSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS, p.GetSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS));

            IEnumerable<ZoneUser> to = new List<ZoneUser>();
            ZoneRoom room = Zone.RoomById(p.GetInt(GenericMessageRequest.KEY_ROOM_ID) ?? -1);
            ZoneUser recipient = Zone.UserById(p.GetInt(GenericMessageRequest.KEY_RECIPIENT) ?? -1);

            switch (type)
            {
                case MessageType.PublicMessage:
                case MessageType.Objectmessage:
                    if (room != null && room.Users.Contains(sender))
                    {
                        o.PutInt(GenericMessageRequest.KEY_ROOM_ID, room.Id);
                        // Object messages go to the others only; public ones come back to the sender too.
                        to = room.Users.Where(u => type == MessageType.PublicMessage || u != sender);
                    }
                    break;

                case MessageType.PrivateMessage:
                    if (recipient != null)
                    {
                        o.PutSOLLAVOArray(GenericMessageRequest.KEY_SENDER_DATA, UserArray(sender, null));
                        to = new[] { sender, recipient }.Distinct();
                    }
                    break;

                case MessageType.BuddyMessage:
                    // Not delivered when the recipient blocked the sender or went offline.
                    if (recipient != null && sender.Buddies.ContainsKey(recipient.Name) && recipient.BuddyOnline
                        && !(recipient.Buddies.TryGetValue(sender.Name, out bool blocked) && blocked))
                        to = new[] { sender, recipient };
                    break;

                case MessageType.ModeratorMessage:
                case MessageType.AdminMessage:
                    int needed = (int)(type == MessageType.AdminMessage ? UserPrivileges.ADMINISTRATOR : UserPrivileges.MODERATOR);

                    if (sender.PrivilegeId >= needed)
                    {
                        o.PutSOLLAVOArray(GenericMessageRequest.KEY_SENDER_DATA, UserArray(sender, null));
                        to = ModeratorRecipients(p);
                    }
                    break;
            }

            foreach (ZoneUser u in to.ToList())
                u.Send(0, BaseRequest.GenericMessage, o);
        }

        /// <summary>The recipients of a moderator or admin message: one user, a room, a group or the zone.</summary>
        private IEnumerable<ZoneUser> ModeratorRecipients(ISFSObject p)
        {
            int mode = p.GetInt(GenericMessageRequest.KEY_RECIPIENT_MODE) ?? MessageRecipientMode.TO_ZONE;

            switch (mode)
            {
                case MessageRecipientMode.TO_USER:
                    return Zone.Users.Values.Where(u => u.Id == p.GetInt(GenericMessageRequest.KEY_RECIPIENT));
                case MessageRecipientMode.TO_ROOM:
                    return Zone.RoomById(p.GetInt(GenericMessageRequest.KEY_RECIPIENT).Value)?.Users ?? new List<ZoneUser>();
                case MessageRecipientMode.TO_GROUP:
                    return Zone.Users.Values.Where(u => u.Groups.Contains(p.GetString(GenericMessageRequest.KEY_RECIPIENT)));
                default:
                    return Zone.Users.Values;
            }
        }

        /// <summary>
        /// Extension calls (sync or async) are answered on controller 1 with the command and its
        /// params echoed, and the room when one was given. The MMO item command also applies the
        /// variables it carries.
        /// </summary>
        private void OnExtension(Session s, Frame f)
        {
            string cmd = f.Params.GetString(ExtensionRequest.KEY_CMD);
            ISFSObject p = f.Params.GetSOLLAVOObject(ExtensionRequest.KEY_PARAMS) ?? SOLLAVOObject.NewInstance();

            if (cmd == SetItemVariablesCommand)
                SetItemVariables(p.GetInt(SetMMOItemVariablesRequest.KEY_ROOM_ID) ?? -1, p.GetInt(SetMMOItemVariablesRequest.KEY_ITEM_ID) ?? -1, p.GetSOLLAVOArray(SetMMOItemVariablesRequest.KEY_VAR_LIST));

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(ExtensionRequest.KEY_CMD, cmd);
            o.PutSOLLAVOObject(ExtensionRequest.KEY_PARAMS, p);

            if (f.Params.ContainsKey(ExtensionRequest.KEY_ROOM))
                o.PutInt(ExtensionRequest.KEY_ROOM, f.Params.GetInt(ExtensionRequest.KEY_ROOM).Value);

            Reply(s, f, f.Action, o, 1);
        }
    }
}
