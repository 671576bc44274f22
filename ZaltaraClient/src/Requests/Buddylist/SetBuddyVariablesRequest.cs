/*
 * Builds a request to set my buddy variables. Validate needs an inited buddy list and at least one
 * variable. Execute turns each variable into its own array and puts the list of arrays under
 * KEY_BUDDY_VARS.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Buddylist
{
    /// <summary>
    /// Sets my buddy variables; the reply names me under KEY_BUDDY_NAME.
    /// </summary>
    public sealed class SetBuddyVariablesRequest : BaseRequest
    {
        internal static readonly string KEY_BUDDY_NAME = "bn";
        internal static readonly string KEY_BUDDY_VARS = "bv";

        /// <summary>
        /// The caller's list is kept by reference, not copied, so changes made to it before Execute
        /// are what gets sent.
        /// </summary>
        private readonly IList<BuddyVariable> buddyVariables;

        public SetBuddyVariablesRequest(IList<BuddyVariable> buddyVariables) : base(BaseRequest.SetBuddyVariables)
        {
            this.buddyVariables = buddyVariables;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            if (!sollavo.BuddyManager.IsInited)
            {
                errors.Add("BuddyList is not inited. Please send an InitBuddyRequest first.");
            }

            // A null list and an empty list fail the same check; the items themselves are not
            // checked here.
            if (buddyVariables == null || buddyVariables.Count == 0)
            {
                errors.Add("No variables were specified");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("SetBuddyVariables request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            ISFSArray varList = SOLLAVOArray.NewInstance();

            foreach (BuddyVariable bv in buddyVariables)
            {
                // The cast needs every item to derive from BaseVariable, as SOLLAVOBuddyVariable
                // does; any other implementation of BuddyVariable throws InvalidCastException.
                // SOLLAVOBuddyVariable's ToSOLLAVOArray also appends its isOffline flag after the
                // base fields.
                varList.AddSOLLAVOArray(((BaseVariable)bv).ToSOLLAVOArray());
            }

            sfso.PutSOLLAVOArray(KEY_BUDDY_VARS, varList);
        }
    }
}
