using System.Collections.Generic;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Joins the first game room of the given groups that matches the expression. A success comes
    /// back as a JoinRoom reply; only a failure comes back under this request's id.
    /// </summary>
    public sealed class QuickJoinGameRequest : BaseRequest
    {
        internal static readonly string KEY_MATCH_EXPRESSION = "me";
        internal static readonly string KEY_GROUP_LIST = "gl";

        private readonly MatchExpression matchExpression;
        private readonly IList<string> whereToSearch;

        /// <summary>
        /// A null expression accepts any game room of the groups.
        /// </summary>
        public QuickJoinGameRequest(MatchExpression matchExpression, IList<string> whereToSearch) : base(BaseRequest.QuickJoinGame)
        {
            this.matchExpression = matchExpression;
            this.whereToSearch = whereToSearch;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (whereToSearch == null || whereToSearch.Count == 0)
            {
                throw new SOLLAVOValidationException("QuickJoinGame request error", new List<string> { "Missing whereToSearch parameter" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutStringArray(KEY_GROUP_LIST, whereToSearch);

            if (matchExpression != null)
            {
                sfso.PutSOLLAVOArray(KEY_MATCH_EXPRESSION, matchExpression.ToSOLLAVOArray());
            }
        }
    }
}
