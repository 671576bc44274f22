/*
 * Builds a request that lifts bans on up to ten user names in one room, with an optional message.
 * Validate gathers every problem and throws them together in one validation exception. Execute
 * writes the names, the room id and any non-empty message into the payload, and it reads room.Id
 * directly.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /**
	 * This request is used to unban one or more users from a room. <br />
	 * Users can be unbanned one room at a time.
	 * 
	 * @see Zaltara.Client.Requests.BanUsersFromRoomRequest
	 */
    public sealed class UnbanUsersFromRoomRequest : BaseRequest
    {
        internal static readonly string KEY_USERS = "u";
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_MESSAGE = "m";

        /// <summary>
        /// Validate checks against this upper bound. For example, 11 names fail with a message that
        /// reports 11 and the limit 10.
        /// </summary>
        private static readonly int MAX_USERS_PER_REQ = 10;

        private readonly IList<string> userNames;
        private readonly Room room;
        private readonly string message;

        public UnbanUsersFromRoomRequest(IList<string> userNames, Room room, string message = null) : base(BaseRequest.UnbanUsersFromRoom)
        {
            // A null list is replaced by an empty one, so Validate reports "No User(s) provided"
            // instead of failing on null.
            this.userNames = userNames ?? new List<string>();
            this.room = room;
            this.message = message;
        }

        /// <summary>
        /// Wraps the single name in a one-element list. Even a null name gives a count of 1 and
        /// passes the count check.
        /// </summary>
        public UnbanUsersFromRoomRequest(string userName, Room room, string message = null) 
            : this(new List<string>() { userName }, room, message)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
            var errors = new List<string>();

            // The name-count check and the room check run independently, so a request with no
            // names and no room reports both errors at once.
            if (userNames == null || userNames.Count < 1)
            {
                errors.Add("No User(s) provided");
            }
            else if (userNames.Count > MAX_USERS_PER_REQ)
            {
                errors.Add("Max # of Users per request execeeded: " + userNames.Count + "; limit is: " + MAX_USERS_PER_REQ);
            }

            if (room == null)
            {
                errors.Add("A non-null Room reference must be provided");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("UnbanUsersFromRoom request error", errors);
            }
        }

        /// <summary>
        /// room must already be non-null, which Validate checks; otherwise reading room.Id throws.
        /// </summary>
        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutShortStringArray(KEY_USERS, userNames);
            sfso.PutInt(KEY_ROOM, room.Id);
            
            // A null or empty message leaves the key out of the payload entirely rather than
            // sending an empty value.
            if (message != null && message.Length > 0) 
            {
                sfso.PutString(KEY_MESSAGE, message);
            }
        }
    }
}
