/*
 * Sends variables of the logged user: each variable, turned into its own array, goes into one
 * array under KEY_VAR_LIST. No user id is written; KEY_USER is not used in this request's own
 * code.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Sets variables of the logged user; the reply names that user under KEY_USER.
    /// </summary>
    public sealed class SetUserVariablesRequest : BaseRequest
    {
        internal static readonly string KEY_USER = "u";
        internal static readonly string KEY_VAR_LIST = "vl";

        private readonly IList<UserVariable> userVariables;

        public SetUserVariablesRequest(IList<UserVariable> userVariables) : base(BaseRequest.SetUserVariables)
        {
            this.userVariables = userVariables;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (userVariables == null || userVariables.Count == 0)
            {
                // Null and empty lists are rejected here, so Execute can loop over the list
                // without checking it.
                throw new SOLLAVOValidationException("SetUserVariables request error", new List<string> { "No variables were specified" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            ISFSArray varList = SOLLAVOArray.NewInstance();

            foreach (UserVariable uv in userVariables)
            {
                // The cast to BaseVariable gives the array form; a UserVariable that is not a
                // BaseVariable makes it throw.
                varList.AddSOLLAVOArray(((BaseVariable)uv).ToSOLLAVOArray());
            }

            sfso.PutSOLLAVOArray(KEY_VAR_LIST, varList);
        }
    }
}
