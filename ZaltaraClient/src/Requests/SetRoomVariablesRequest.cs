/*
 * Sends room variables for one room: the room id goes under KEY_VAR_ROOM, and each variable goes
 * as its own array inside one array under KEY_VAR_LIST. Validate checks that a room can be found
 * and that the list has entries. Execute relies on those checks, because it reads the list and the
 * room's Id without testing for null.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    public sealed class SetRoomVariablesRequest : BaseRequest
    {
        internal static readonly string KEY_VAR_ROOM = "r";
        internal static readonly string KEY_VAR_LIST = "vl";

        private readonly IList<RoomVariable> roomVariables;
        private readonly Room room;

        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public SetRoomVariablesRequest(IList<RoomVariable> roomVariables, Room room = null) : base(BaseRequest.SetRoomVariables)
        {
            this.roomVariables = roomVariables;
            this.room = room;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Both problems are collected so one exception reports them together; no room plus an
            // empty list gives two messages.
            List<string> errors = new();

            if ((room ?? sollavo.LastJoinedRoom) == null)
            {
                errors.Add("You are not joined in any room");
            }

            if (roomVariables == null || roomVariables.Count == 0)
            {
                errors.Add("No variables were specified");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("SetRoomVariables request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            ISFSArray varList = SOLLAVOArray.NewInstance();

            foreach (RoomVariable rv in roomVariables)
            {
                // Each variable is cast to BaseVariable for its array form, so a RoomVariable that
                // is not one makes this cast throw.
                varList.AddSOLLAVOArray(((BaseVariable)rv).ToSOLLAVOArray());
            }

            // The room is resolved again rather than kept from Validate, so the last joined room
            // is read at the time of sending.
            sfso.PutInt(KEY_VAR_ROOM, (room ?? sollavo.LastJoinedRoom).Id);
            sfso.PutSOLLAVOArray(KEY_VAR_LIST, varList);
        }
    }
}
