using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Turns the logged user from spectator into player; the reply names the room, the user and
    /// the player id given.
    /// </summary>
    public sealed class SpectatorToPlayerRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM_ID = "r";
        internal static readonly string KEY_USER_ID = "u";
        internal static readonly string KEY_PLAYER_ID = "p";

        private readonly Room room;

        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public SpectatorToPlayerRequest(Room targetRoom = null) : base(BaseRequest.SpectatorToPlayer)
        {
            room = targetRoom;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if ((room ?? sollavo.LastJoinedRoom) == null)
            {
                throw new SOLLAVOValidationException("SpectatorToPlayer request error", new List<string> { "You are not joined in any room" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutInt(KEY_ROOM_ID, (room ?? sollavo.LastJoinedRoom).Id);
        }
    }
}
