/*
 * Builds a remove-buddy request. Validate throws one SOLLAVOValidationException listing every
 * problem when the buddy list is not inited or the name is null or empty. Execute writes only the
 * name, under KEY_BUDDY_NAME.
 */
using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Buddylist
{
    public sealed class RemoveBuddyRequest : BaseRequest
    {
        internal static readonly string KEY_BUDDY_NAME = "bn";

        private readonly string name;

        public RemoveBuddyRequest(string buddyName) : base(BaseRequest.RemoveBuddy)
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

            // A name of only spaces has a length above 0 and passes.
            if (name == null || name.Length == 0)
            {
                errors.Add("Invalid buddy name: " + name);
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("RemoveBuddy request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_BUDDY_NAME, name);
        }
    }
}
