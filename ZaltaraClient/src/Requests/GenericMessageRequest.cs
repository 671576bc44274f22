/*
 * Sends every kind of chat or data message through one request id. The value of type chooses both
 * which checks Validate runs and which recipient keys Execute writes. Public and object messages
 * target a room, falling back to the last joined room. Private and buddy messages target an int
 * user id. Every other kind, such as moderator and admin messages, uses sendMode to read recipient
 * as a User, Room, group string or nothing. The message text and the params object are added by
 * Execute after the recipient, each only when it is non-null.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Every message kind is sent under this request's id, with its kind in KEY_MESSAGE_TYPE. The
    /// subclasses only set the fields; Validate and Execute read them by kind.
    /// </summary>
    public class GenericMessageRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM_ID = "r";
        internal static readonly string KEY_USER_ID = "u";
        internal static readonly string KEY_MESSAGE = "m";
        internal static readonly string KEY_MESSAGE_TYPE = "t";
        internal static readonly string KEY_RECIPIENT = "rc";
        internal static readonly string KEY_RECIPIENT_MODE = "rm";
        internal static readonly string KEY_XTRA_PARAMS = "p";
        internal static readonly string KEY_SENDER_DATA = "sd";

        /// <summary>
        /// Set by subclasses; Validate and Execute both branch on it, so it must be assigned before
        /// the request is sent.
        /// </summary>
        internal GenericMessageType type;
        protected string message;
        protected ISFSObject parameters;

        /// <summary>
        /// A user id (int) for private and buddy messages, the target room (or null for the last
        /// joined room) for public and object messages, and the Target of the recipient mode for
        /// moderator and admin messages.
        /// </summary>
        protected object recipient;

        /// <summary>
        /// One of the MessageRecipientMode constants; read for moderator and admin messages only.
        /// </summary>
        protected int sendMode;

        protected GenericMessageRequest() : base(BaseRequest.GenericMessage)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            // Each case adds to one error list, so a message that is empty and has no room reports
            // both errors.
            switch (type)
            {
                case GenericMessageType.PUBLIC_MSG:
                    CheckMessage(errors);
                    CheckRoom(sollavo, errors);
                    break;

                // An object message needs params but no text, so CheckMessage is skipped here.
                case GenericMessageType.OBJECT_MSG:
                    if (parameters == null)
                    {
                        errors.Add("Object message is null!");
                    }
                    CheckRoom(sollavo, errors);
                    break;

                case GenericMessageType.PRIVATE_MSG:
                case GenericMessageType.BUDDY_MSG:
                    CheckMessage(errors);
                    // The recipient must be a boxed int of 0 or more: 5 passes, while -1, null or
                    // a User object is rejected.
                    if (!(recipient is int id) || id < 0)
                    {
                        errors.Add("Invalid recipient id: " + recipient);
                    }
                    // Buddy messages also need the buddy manager to be initialised.
                    if (type == GenericMessageType.BUDDY_MSG && !sollavo.BuddyManager.IsInited)
                    {
                        errors.Add("BuddyList is not inited. Please send an InitBuddyRequest first.");
                    }
                    break;

                default:
                    CheckMessage(errors);
                    // Example: TO_GROUP with "lobby" passes, but with "" or a Room it fails.
                    // TO_ZONE accepts any recipient, and an unknown mode always fails.
                    bool fits = sendMode switch
                    {
                        MessageRecipientMode.TO_USER => recipient is User,
                        MessageRecipientMode.TO_ROOM => recipient is Room,
                        MessageRecipientMode.TO_GROUP => recipient is string groupId && groupId.Length > 0,
                        MessageRecipientMode.TO_ZONE => true,
                        _ => false
                    };
                    if (!fits)
                    {
                        errors.Add("Missing or invalid recipient for recipient mode " + sendMode);
                    }
                    break;
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("GenericMessage request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // The message kind goes first as a byte, for every branch.
            sfso.PutByte(KEY_MESSAGE_TYPE, (byte)type);

            switch (type)
            {
                case GenericMessageType.PUBLIC_MSG:
                case GenericMessageType.OBJECT_MSG:
                    // A recipient that is not a Room falls back to the last joined room. CheckRoom
                    // has already ensured one of the two exists.
                    sfso.PutInt(KEY_ROOM_ID, ((recipient as Room) ?? sollavo.LastJoinedRoom).Id);
                    break;

                case GenericMessageType.PRIVATE_MSG:
                case GenericMessageType.BUDDY_MSG:
                    // The unboxing cast works only because Validate has confirmed recipient is an
                    // int.
                    sfso.PutInt(KEY_RECIPIENT, (int)recipient);
                    break;

                default:
                    // For these kinds the recipient key is typed by what recipient holds: an int
                    // id for a User or Room, or a string for a group.
                    sfso.PutInt(KEY_RECIPIENT_MODE, sendMode);

                    // The zone mode has no target, so no recipient key is sent.
                    if (recipient is User user)
                    {
                        sfso.PutInt(KEY_RECIPIENT, user.Id);
                    }
                    else if (recipient is Room room)
                    {
                        sfso.PutInt(KEY_RECIPIENT, room.Id);
                    }
                    else if (recipient is string groupId)
                    {
                        sfso.PutString(KEY_RECIPIENT, groupId);
                    }
                    break;
            }

            // Object messages carry only the params object.
            if (message != null)
            {
                sfso.PutString(KEY_MESSAGE, message);
            }

            if (parameters != null)
            {
                sfso.PutSOLLAVOObject(KEY_XTRA_PARAMS, parameters);
            }
        }

        private void CheckMessage(List<string> errors)
        {
            if (message == null || message.Length == 0)
            {
                errors.Add("Message is empty!");
            }
        }

        /// <summary>
        /// This uses the same Room-or-last-joined fallback as Execute, so the room it checks is the
        /// one that gets sent.
        /// </summary>
        private void CheckRoom(ElneRen sollavo, List<string> errors)
        {
            if (((recipient as Room) ?? sollavo.LastJoinedRoom) == null)
            {
                errors.Add("You are not joined in any room");
            }
        }
    }
}
