using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Turns the logged user from player into spectator; the reply names the room and the user.
    /// </summary>
    public sealed class PlayerToSpectatorRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM_ID = "r";
        internal static readonly string KEY_USER_ID = "u";

        private readonly Room room;

        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public PlayerToSpectatorRequest(Room targetRoom = null) : base(BaseRequest.PlayerToSpectator)
        {
            room = targetRoom;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if ((room ?? sollavo.LastJoinedRoom) == null)
            {
                throw new SOLLAVOValidationException("PlayerToSpectator request error", new List<string> { "You are not joined in any room" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutInt(KEY_ROOM_ID, (room ?? sollavo.LastJoinedRoom).Id);
        }
    }
}
