/*
 * Sets or clears a room's password. The room and the new password are stored at construction.
 * Validate rejects a null room or a null password, and Execute sends the room id and the password
 * text.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Sets a new room password; an empty one removes it. The reply tells, under the same key,
    /// whether the room is now password protected.
    /// </summary>
    public sealed class ChangeRoomPasswordStateRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_PASS = "p";

        private readonly Room room;
        private readonly string newPass;

        public ChangeRoomPasswordStateRequest(Room room, string newPass) : base(BaseRequest.ChangeRoomPassword)
        {
            this.room = room;
            this.newPass = newPass;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            if (room == null)
            {
                errors.Add("A non-null Room reference must be provided");
            }

            // Unlike a room name, an empty string passes this check, because an empty password is
            // how protection is removed; only null is refused.
            if (newPass == null)
            {
                errors.Add("Invalid new room password. It must be a non-null string.");
            }

            // Both checks run before this, so a null room and a null password give one exception
            // listing two errors.
            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("ChangeRoomPasswordState request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // room is dereferenced here unchecked, so this relies on Validate having rejected a
            // null room.
            sfso.PutInt(KEY_ROOM, room.Id);
            // The password goes out as given, in clear text and unhashed, unlike the login
            // password.
            sfso.PutString(KEY_PASS, newPass);
        }
    }
}
