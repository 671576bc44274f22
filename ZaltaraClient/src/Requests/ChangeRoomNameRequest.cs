/*
 * Asks the server to rename a room. The constructor only stores the room and the new name.
 * Validate collects every problem before it throws, and Execute then writes the room id and the
 * name into the request payload.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    public sealed class ChangeRoomNameRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_NAME = "n";

        private readonly Room room;
        private readonly string newName;

        public ChangeRoomNameRequest(Room room, string newName) : base(BaseRequest.ChangeRoomName)
        {
            this.room = room;
            this.newName = newName;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Errors are gathered rather than thrown one by one, so a null room with an empty name
            // reports both messages in one exception.
            List<string> errors = new();

            if (room == null)
            {
                errors.Add("A non-null Room reference must be provided");
            }

            // The name must hold at least one character: both null and "" are rejected here.
            if (newName == null || newName.Length == 0)
            {
                errors.Add("Invalid new room name. It must be a non-null and non-empty string.");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("ChangeRoomName request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // Execute reads room.Id without a null check, so it depends on Validate having passed
            // first.
            sfso.PutInt(KEY_ROOM, room.Id);
            sfso.PutString(KEY_NAME, newName);
        }
    }
}
