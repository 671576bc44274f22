using System.Collections.Generic;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Searches rooms matching an expression, in one group or in all of them; the reply lists the
    /// rooms found under KEY_FILTERED_ROOMS.
    /// </summary>
    public sealed class FindRoomsRequest : BaseRequest
    {
        internal static readonly string KEY_EXPRESSION = "e";
        internal static readonly string KEY_GROUP = "g";
        internal static readonly string KEY_LIMIT = "l";
        internal static readonly string KEY_FILTERED_ROOMS = "fr";

        private readonly MatchExpression matchExpr;
        private readonly string groupId;
        private readonly int limit;

        /// <summary>
        /// A null group searches every group; a limit of 0 returns every room found.
        /// </summary>
        public FindRoomsRequest(MatchExpression expr, string groupId = null, int limit = 0) : base(BaseRequest.FindRooms)
        {
            matchExpr = expr;
            this.groupId = groupId;
            this.limit = limit;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (matchExpr == null)
            {
                throw new SOLLAVOValidationException("FindRooms request error", new List<string> { "Missing Match Expression" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutSOLLAVOArray(KEY_EXPRESSION, matchExpr.ToSOLLAVOArray());

            if (groupId != null)
            {
                sfso.PutString(KEY_GROUP, groupId);
            }

            if (limit > 0)
            {
                sfso.PutInt(KEY_LIMIT, limit);
            }
        }
    }
}
