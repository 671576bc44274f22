/*
 * Sends a new position for the logged user in an MMO room. The room defaults to the last joined
 * one. Validate requires a position and a room of MMORoom type. Execute sends the room id and the
 * position as an array. The remaining keys name the proximity-list changes found in the reply and
 * in pushes.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.MMO
{
    /// <summary>
    /// Moves the logged user in an MMO room. The reply and the pushes to others carry the changes
    /// to each proximity list.
    /// </summary>
    public sealed class SetUserPositionRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_VEC3D = "v";
        internal static readonly string KEY_PLUS_USER_LIST = "pu";
        internal static readonly string KEY_MINUS_USER_LIST = "mu";
        internal static readonly string KEY_PLUS_ITEM_LIST = "pi";
        internal static readonly string KEY_MINUS_ITEM_LIST = "mi";

        private readonly Vec3D pos;
        private readonly Room room;

        /// <summary>
        /// A null room means the last joined room.
        /// </summary>
        public SetUserPositionRequest(Vec3D pos, Room room = null) : base(BaseRequest.SetUserPosition)
        {
            this.pos = pos;
            this.room = room;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            if (pos == null)
            {
                errors.Add("Position must be a valid Vec3D");
            }

            // Both a missing room and a non-MMO room fail this type test, because an `is` test is
            // false for null.
            if (!((room ?? sollavo.LastJoinedRoom) is MMORoom))
            {
                errors.Add("Room is null or not an MMORoom");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("SetUserPosition request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // This resolves the same room as Validate, so the room sent is the one that was
            // checked.
            sfso.PutInt(KEY_ROOM, (room ?? sollavo.LastJoinedRoom).Id);
            // pos is converted to an array and stored with the generic Put, not a typed put call.
            sfso.Put(KEY_VEC3D, pos.ToArray());
        }
    }
}
