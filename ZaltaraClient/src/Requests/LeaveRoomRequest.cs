using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Leaves a room. The server answers with the user-exit push for the logged user.
    /// </summary>
    public sealed class LeaveRoomRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM_ID = "r";

        private readonly Room room;

        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public LeaveRoomRequest(Room room = null) : base(BaseRequest.LeaveRoom)
        {
            this.room = room;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if ((room ?? sollavo.LastJoinedRoom) == null)
            {
                throw new SOLLAVOValidationException("LeaveRoom request error", new List<string> { "You are not joined in any room" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutInt(KEY_ROOM_ID, (room ?? sollavo.LastJoinedRoom).Id);
        }
    }
}
