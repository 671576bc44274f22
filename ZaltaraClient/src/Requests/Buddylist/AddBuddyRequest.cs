/*
 * Builds an add-buddy request. Validate gathers every problem into one SOLLAVOValidationException:
 * a buddy list that is not inited, and a null or empty name. Execute writes the name into the
 * request's sfso object.
 */
using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Buddylist
{
    /// <summary>
    /// Sends the buddy's name under KEY_BUDDY_NAME; the reply carries the new buddy's data under
    /// that same key.
    /// </summary>
    public sealed class AddBuddyRequest : BaseRequest
    {
        internal static readonly string KEY_BUDDY_NAME = "bn";

        private readonly string name;

        public AddBuddyRequest(string buddyName) : base(BaseRequest.AddBuddy)
        {
            name = buddyName;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            if (!sollavo.BuddyManager.IsInited)
            {
                errors.Add("BuddyList is not inited. Please send an InitBuddyRequest first.");
            }

            // Only null and length 0 are rejected, so a name made of spaces passes.
            if (name == null || name.Length == 0)
            {
                errors.Add("Invalid buddy name: " + name);
            }

            // Both checks run before anything is thrown, so a call with an uninited list and an
            // empty name reports two errors at once.
            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("AddBuddy request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_BUDDY_NAME, name);
        }
    }
}
