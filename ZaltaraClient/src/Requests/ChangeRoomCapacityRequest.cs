/*
 * Builds a request to change a room's user and spectator limits. Validate gathers three problems
 * into one SOLLAVOValidationException: a null room, a user limit below 1 and a negative spectator
 * limit. Execute sends the room id and both limits as ints.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    public sealed class ChangeRoomCapacityRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_USER_SIZE = "u";
        internal static readonly string KEY_SPEC_SIZE = "s";

        private readonly Room room;
        private readonly int newMaxUsers;
        private readonly int newMaxSpect;

        public ChangeRoomCapacityRequest(Room room, int newMaxUsers, int newMaxSpect) : base(BaseRequest.ChangeRoomCapacity)
        {
            this.room = room;
            this.newMaxUsers = newMaxUsers;
            this.newMaxSpect = newMaxSpect;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            // Execute dereferences room for its id, so a null room has to be caught here.
            if (room == null)
            {
                errors.Add("A non-null Room reference must be provided");
            }

            // Users need at least 1 while spectators may be 0. For example, (room, 10, 0) passes
            // and (room, 0, 5) fails.
            if (newMaxUsers < 1)
            {
                errors.Add("maxUsers must be > 0");
            }

            if (newMaxSpect < 0)
            {
                errors.Add("maxSpectators must be >= 0");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("ChangeRoomCapacity request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // Only the id is sent; this request does not change the Room object's MaxUsers,
            // MaxSpectators or their sum, Capacity.
            sfso.PutInt(KEY_ROOM, room.Id);
            sfso.PutInt(KEY_USER_SIZE, newMaxUsers);
            sfso.PutInt(KEY_SPEC_SIZE, newMaxSpect);
        }
    }
}
