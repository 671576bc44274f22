/*
 * Maps a short code from the server to an entry of a fixed message table and fills in its numbered
 * placeholders. It uses plain text replacement instead of string.Format, so braces inside the
 * arguments need no escaping and nothing throws when a placeholder has no argument. The table is
 * built once, when the class is first used, and nothing in the class changes it afterwards.
 */
using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Util
{
    /// <summary>
    /// Turns an error code and its parameters into a readable message. "{0}", "{1}", ... in a
    /// message take the parameter at that position.
    /// </summary>
    public static class SOLLAVOErrorCodes
    {
        /// <summary>
        /// Each code may appear only once: a duplicate key in this initializer makes Dictionary.Add
        /// throw during type initialization, so the first use of the class fails. A message with no
        /// placeholder ignores every argument.
        /// </summary>
        private static readonly Dictionary<SOLLAVOErrorCode, string> messages = new Dictionary<SOLLAVOErrorCode, string>()
        {
            { SOLLAVOErrorCode.INVALID_REQUEST, "Invalid request: {0}" },
            { SOLLAVOErrorCode.NOT_LOGGED_IN, "The user is not logged in" },
            { SOLLAVOErrorCode.NOT_ENOUGH_PERMISSION, "Not enough permission to {0}" },

            { SOLLAVOErrorCode.LOGIN_BAD_USER_NAME, "Login failed, bad user name: {0}" },
            { SOLLAVOErrorCode.LOGIN_BAD_PASSWORD, "Login failed, bad password for user: {0}" },
            { SOLLAVOErrorCode.LOGIN_ALREADY_LOGGED, "Login failed, user already logged in: {0}" },
            { SOLLAVOErrorCode.LOGIN_ZONE_UNKNOWN, "Login failed, unknown zone: {0}" },

            { SOLLAVOErrorCode.ROOM_NAME_TAKEN, "A room named {0} already exists" },
            { SOLLAVOErrorCode.ROOM_FULL, "Room {0} is full" },
            { SOLLAVOErrorCode.ROOM_WRONG_PASSWORD, "Wrong password for room {0}" },
            { SOLLAVOErrorCode.ROOM_NOT_FOUND, "Room {0} does not exist" },
            { SOLLAVOErrorCode.ROOM_NOT_JOINED, "The user is not joined in room {0}" },
            { SOLLAVOErrorCode.ROOM_BANNED, "The user is banned from room {0}" },
            { SOLLAVOErrorCode.ROOM_GROUP_ALREADY_SUBSCRIBED, "Room group {0} is already subscribed" },
            { SOLLAVOErrorCode.ROOM_GROUP_NOT_SUBSCRIBED, "Room group {0} is not subscribed" },

            { SOLLAVOErrorCode.BUDDY_LIST_NOT_INITED, "The buddy list is not initialized" },
            { SOLLAVOErrorCode.BUDDY_ALREADY_IN_LIST, "{0} is already in the buddy list" },
            { SOLLAVOErrorCode.BUDDY_NOT_FOUND, "{0} is not in the buddy list" },

            { SOLLAVOErrorCode.INVITATION_NOT_FOUND, "Invitation {0} is unknown or has expired" }
        };

        /// <summary>
        /// A code with no message gives a generic message naming the code. Placeholders without a
        /// parameter stay as they are.
        /// </summary>
        public static string GetErrorMessage(short code, string[] args)
        {
            // Casting any short to the enum succeeds even when no member has that value; such
            // codes just miss the lookup, so code 999 gives "Unknown error, code: 999".
            if (!messages.TryGetValue((SOLLAVOErrorCode)code, out string message))
                return "Unknown error, code: " + code;

            // Arguments beyond the highest placeholder are ignored. args is only read for known
            // codes, and a null array there throws NullReferenceException.
            for (int i = 0; i < args.Length; i++)
            {
                // Replacements run in order, so if args[0] contains "{1}", the next pass replaces
                // that text as well. For example, "Room {0} is full" with ["A"] gives "Room A is
                // full". A null argument removes its placeholder.
                message = message.Replace("{" + i + "}", args[i]);
            }
            return message;
        }
    }
}
