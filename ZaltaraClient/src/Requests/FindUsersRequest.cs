/*
 * Runs a server-side user search. The constructor stores the match expression, Validate refuses a
 * null one, and Execute serializes it into the payload.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Searches users matching an expression; the reply lists the users found under
    /// KEY_FILTERED_USERS.
    /// </summary>
    public sealed class FindUsersRequest : BaseRequest
    {
        internal static readonly string KEY_EXPRESSION = "e";
        internal static readonly string KEY_FILTERED_USERS = "fu";

        private readonly MatchExpression matchExpr;

        public FindUsersRequest(MatchExpression expr) : base(BaseRequest.FindUsers)
        {
            matchExpr = expr;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Without an expression there is nothing to search by, so the request is refused
            // before anything is sent.
            if (matchExpr == null)
            {
                throw new SOLLAVOValidationException("FindUsers request error", new List<string> { "Missing Match Expression" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // The expression travels in its array form.
            sfso.PutSOLLAVOArray(KEY_EXPRESSION, matchExpr.ToSOLLAVOArray());
        }
    }
}
