/*
 * Builds a request to block or unblock one buddy. Validate gathers two problems into a single
 * SOLLAVOValidationException: a buddy list that is not inited, and an empty or null name. Execute
 * writes the name and the wanted block state into sfso.
 */
using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Buddylist
{
    /// <summary>
    /// Blocks or unblocks a buddy. The reply carries either the buddy's new data under KEY_BUDDY
    /// or the new block state under KEY_BUDDY_BLOCK_STATE.
    /// </summary>
    public sealed class BlockBuddyRequest : BaseRequest
    {
        internal static readonly string KEY_BUDDY_NAME = "bn";
        /// <summary>
        /// The same key carries the outgoing flag and the reply's block state.
        /// </summary>
        internal static readonly string KEY_BUDDY_BLOCK_STATE = "bs";
        internal static readonly string KEY_BUDDY = "bd";

        private readonly string buddyName;
        /// <summary>
        /// true asks the server to block the buddy and false to unblock it; the value is sent
        /// unchanged.
        /// </summary>
        private readonly bool blocked;

        public BlockBuddyRequest(string buddyName, bool blocked) : base(BaseRequest.BlockBuddy)
        {
            this.buddyName = buddyName;
            this.blocked = blocked;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            // A failed check adds a message rather than throwing, so one exception can list both
            // problems.
            if (!sollavo.BuddyManager.IsInited)
            {
                errors.Add("BuddyList is not inited. Please send an InitBuddyRequest first.");
            }

            if (buddyName == null || buddyName.Length == 0)
            {
                errors.Add("Invalid buddy name: " + buddyName);
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("BlockBuddy request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_BUDDY_NAME, buddyName);
            sfso.PutBool(KEY_BUDDY_BLOCK_STATE, blocked);
        }
    }
}
