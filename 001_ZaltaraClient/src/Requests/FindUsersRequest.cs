using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Searches users matching an expression, in one room or in the whole zone; the reply lists
    /// the users found under KEY_FILTERED_USERS.
    /// </summary>
    public sealed class FindUsersRequest : BaseRequest
    {
        internal static readonly string KEY_EXPRESSION = "e";
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_LIMIT = "l";
        internal static readonly string KEY_FILTERED_USERS = "fu";

        private readonly MatchExpression matchExpr;
        private readonly Room room;
        private readonly int limit;

        /// <summary>
        /// A null room searches the whole zone; a limit of 0 returns every user found.
        /// </summary>
        public FindUsersRequest(MatchExpression expr, Room room = null, int limit = 0) : base(BaseRequest.FindUsers)
        {
            matchExpr = expr;
            this.room = room;
            this.limit = limit;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (matchExpr == null)
            {
                throw new SOLLAVOValidationException("FindUsers request error", new List<string> { "Missing Match Expression" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutSOLLAVOArray(KEY_EXPRESSION, matchExpr.ToSOLLAVOArray());

            if (room != null)
            {
                sfso.PutInt(KEY_ROOM, room.Id);
            }

            if (limit > 0)
            {
                sfso.PutInt(KEY_LIMIT, limit);
            }
        }
    }
}
