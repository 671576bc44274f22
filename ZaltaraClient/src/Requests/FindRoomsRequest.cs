/*
 * Runs a server-side room search. The constructor stores the match expression, Validate refuses a
 * null one, and Execute serializes it into the payload.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Searches rooms matching an expression; the reply lists the rooms found under
    /// KEY_FILTERED_ROOMS.
    /// </summary>
    public sealed class FindRoomsRequest : BaseRequest
    {
        internal static readonly string KEY_EXPRESSION = "e";
        internal static readonly string KEY_FILTERED_ROOMS = "fr";

        private readonly MatchExpression matchExpr;

        public FindRoomsRequest(MatchExpression expr) : base(BaseRequest.FindRooms)
        {
            matchExpr = expr;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // An expression is mandatory here, unlike the cluster request, where null matches any
            // room.
            if (matchExpr == null)
            {
                throw new SOLLAVOValidationException("FindRooms request error", new List<string> { "Missing Match Expression" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // The expression travels in its array form.
            sfso.PutSOLLAVOArray(KEY_EXPRESSION, matchExpr.ToSOLLAVOArray());
        }
    }
}
