/*
 * Names the buddy-list event types as strings and builds an event from one of them plus a
 * parameter dictionary, which goes to ApiEvent; only code in this assembly can construct one.
 */
using System.Collections.Generic;

namespace Zaltara.Client.Core
{
    /// <summary>
    /// Defines constants for buddy list events.
    /// </summary>
    public class SOLLAVOBuddyEvent : ApiEvent
    {
        /// <summary>
        /// Static readonly fields, unlike const ones, are read at run time by other assemblies.
        /// </summary>
        public static readonly string BUDDY_ADD = "buddyAdd";
        public static readonly string BUDDY_BLOCK = "buddyBlock";
        public static readonly string BUDDY_ERROR = "buddyError";
        public static readonly string BUDDY_LIST_INIT = "buddyListInit";
        public static readonly string BUDDY_MESSAGE = "buddyMessage";
        public static readonly string BUDDY_ONLINE_STATE_CHANGE = "buddyOnlineStateChange";
        public static readonly string BUDDY_REMOVE = "buddyRemove";
        public static readonly string BUDDY_VARIABLES_UPDATE = "buddyVariablesUpdate";

        internal SOLLAVOBuddyEvent(string type, IDictionary<string, object> parameters) : base(type, parameters) { }
    }
}
