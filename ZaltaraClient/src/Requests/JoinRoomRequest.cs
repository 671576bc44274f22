/*
 * Joins a room by id or by name. The three constructors all funnel into the id constructor, with
 * -1 meaning that no id was given. Validate demands either a usable id or a non-empty name.
 * Execute then sends exactly one of the two, plus an optional password and the spectator flag.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Joins a room given by id, name or object. ElneRen refuses a second one while a join is in
    /// flight.
    /// </summary>
    public sealed class JoinRoomRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_USER_LIST = "ul";
        internal static readonly string KEY_ROOM_ID = "i";
        internal static readonly string KEY_ROOM_NAME = "n";
        internal static readonly string KEY_PASS = "p";
        internal static readonly string KEY_AS_SPECTATOR = "sp";

        /// <summary>
        /// -1 marks that no id was given; any id of 0 or more is treated as a real id.
        /// </summary>
        private readonly int id = -1;
        private readonly string name;
        private readonly string pass;
        private readonly bool asSpectator;

        public JoinRoomRequest(int id, string pass = null, bool asSpectator = false) : base(BaseRequest.JoinRoom)
        {
            this.id = id;
            this.pass = pass;
            this.asSpectator = asSpectator;
        }

        /// <summary>
        /// Passing -1 forces Execute to send the name instead of an id.
        /// </summary>
        public JoinRoomRequest(string name, string pass = null, bool asSpectator = false) : this(-1, pass, asSpectator)
        {
            this.name = name;
        }

        /// <summary>
        /// A null room gives id -1 and no name, so Validate will reject it.
        /// </summary>
        public JoinRoomRequest(Room room, string pass = null, bool asSpectator = false) : this(room != null ? room.Id : -1, pass, asSpectator)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Example: new JoinRoomRequest("Lobby") has id -1 and a name, so it passes, while new
            // JoinRoomRequest(-1) fails.
            if (id < 0 && string.IsNullOrEmpty(name))
            {
                throw new SOLLAVOValidationException("JoinRoomRequest Error", new List<string> { "Missing Room id or name" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // When both are present the id wins, but only the id constructor can set one, and it
            // never sets a name.
            if (id >= 0)
            {
                sfso.PutInt(KEY_ROOM_ID, id);
            }
            else
            {
                sfso.PutString(KEY_ROOM_NAME, name);
            }

            // An empty password is treated like a missing one and its key is left out.
            if (pass != null && pass.Length > 0)
            {
                sfso.PutString(KEY_PASS, pass);
            }

            // The spectator flag is always sent, false included.
            sfso.PutBool(KEY_AS_SPECTATOR, asSpectator);
        }
    }
}
