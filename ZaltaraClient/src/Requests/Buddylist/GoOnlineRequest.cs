using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Buddylist
{
    /// <summary>
    /// Sets my buddy online state, sent as a bool. The reply and the pushes to my buddies carry
    /// the state as a BuddyOnlineState byte under the same key.
    /// </summary>
    public sealed class GoOnlineRequest : BaseRequest
    {
        internal static readonly string KEY_ONLINE = "o";
        internal static readonly string KEY_BUDDY_NAME = "bn";
        internal static readonly string KEY_BUDDY_ID = "bi";

        private readonly bool online;

        public GoOnlineRequest(bool online) : base(BaseRequest.GoOnline)
        {
            this.online = online;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (!sollavo.BuddyManager.IsInited)
            {
                throw new SOLLAVOValidationException("GoOnline request error", new List<string> { "BuddyList is not inited. Please send an InitBuddyRequest first." });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // The local state changes now, so the reply finds it in synch.
            sollavo.BaseBuddyManager.MyOnlineState = online;

            sfso.PutBool(KEY_ONLINE, online);
        }
    }
}
