/*
 * Describes a request that bans a list of users from one room for a time span, with an optional
 * message. Validate checks user count, room and interval, then throws once with every failure
 * found. Execute writes user ids, room id, interval, unit and message into the inherited parameter
 * object under short keys. Execute reads room.Id without a null check, so it depends on Validate
 * having rejected a null room first.
 */
using Zaltara.Client;
using Zaltara.Client.Entities;
using Zaltara.Client.Exceptions;
using System.Collections.Generic;
using System.Linq;
using Zaltara.Client.Util;
namespace Zaltara.Client.Requests
{

    public sealed class BanUsersFromRoomRequest : BaseRequest
    {
        /// <summary>
        /// These one-letter keys name the fields Execute writes into the parameter object.
        /// </summary>
        internal static readonly string KEY_USERS = "u";
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_INTERVAL = "i";
        internal static readonly string KEY_TIME_UNIT = "t";
        internal static readonly string KEY_MESSAGE = "m";

        /// <summary>
        /// With 11 users Validate adds "Max # of banned Users per request execeeded: 11; limit is:
        /// 10".
        /// </summary>
        private static readonly int MAX_BAN_PER_REQ = 10;

        private readonly IList<User> users;
        private readonly Room room;
        private readonly int timeInterval;
        private readonly TimeUnit timeUnit;
        private readonly string message;

        public BanUsersFromRoomRequest(
            IList<User> users, Room room, string message = null,
            int timeInterval = 1,
            TimeUnit timeUnit = TimeUnit.HOURS) : base(BanUsersFromRoom)
        {

            // A null list becomes empty, so Validate reports "No User(s) provided" instead of
            // throwing on Count.
            this.users = users ?? new List<User>();
            this.room = room;
            this.timeInterval = timeInterval;
            this.timeUnit = timeUnit;
            this.message = message;
        }

        /// <summary>
        /// A single null user still gives Count 1 and passes the count check, but Execute then
        /// filters it out and sends an empty id array.
        /// </summary>
        public BanUsersFromRoomRequest(
            User user, Room room, string message = null,
            int timeInterval = 1,
            TimeUnit timeUnit = TimeUnit.HOURS) :
            this(new List<User> { user }, room, message, timeInterval,
                timeUnit)
        {
        }

        /// <summary>
        /// Errors are collected rather than thrown one at a time, so one exception lists every
        /// problem.
        /// </summary>
        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            // At lest there must be one user
            if (users == null || users.Count < 1)
            {
                errors.Add("No User(s) provided");
            }
            else if (users.Count > MAX_BAN_PER_REQ)
            {
                errors.Add("Max # of banned Users per request execeeded: " +
                    users.Count + "; limit is: " + MAX_BAN_PER_REQ);
            }

            if (room == null)
            {
                errors.Add("A non-null Room reference must be provided");
            }

            // The allowed range depends on the unit: 30 HOURS fails, 30 MINUTES passes, and any
            // other unit gets no range check.
            if (timeUnit == TimeUnit.HOURS)
            {
                if (timeInterval < 1 || timeInterval > 24)
                {
                    errors.Add(
                        "Invalid time interval: Users can be banned for 1 to 24 hours");
                }
            }
            if (timeUnit == TimeUnit.MINUTES)
            {
                if (timeInterval < 1 || timeInterval > 60)
                {
                    errors.Add(
                        "Invalid time interval: Users can be banned for 1 to 60 minutes");
                }
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException(
                    "BanUsersFromRoom request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // Null entries are dropped here, so the id array can be shorter than users.Count.
            List<int> uids =
                users.Where(item => item != null).Select(item => item.Id).ToList();

            sfso.PutIntArray(KEY_USERS, uids);
            sfso.PutInt(KEY_ROOM, room.Id);
            sfso.PutInt(KEY_INTERVAL, timeInterval);
            // The unit is sent as the byte value of the enum.
            sfso.PutByte(KEY_TIME_UNIT, (byte)timeUnit);

            // A null or empty message is left out entirely rather than sent as an empty string.
            if (message != null && message.Length > 0)
            {
                sfso.PutString(KEY_MESSAGE, message);
            }
        }
    }
}
