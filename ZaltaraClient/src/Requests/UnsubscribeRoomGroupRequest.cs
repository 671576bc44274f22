/*
 * Sends one room group id under KEY_GROUP_ID to end the subscription to that group. Unlike the
 * subscribe request, it declares no key for a room list in the reply.
 */
using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    public sealed class UnsubscribeRoomGroupRequest : BaseRequest
    {
        internal static readonly string KEY_GROUP_ID = "g";

        private readonly string groupId;

        public UnsubscribeRoomGroupRequest(string groupId) : base(BaseRequest.UnsubscribeRoomGroup)
        {
            this.groupId = groupId;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Null or empty ids fail here; any other string, spaces included, is sent unchanged.
            if (groupId == null || groupId.Length == 0)
            {
                throw new SOLLAVOValidationException("UnsubscribeGroup request Error", new List<string> { "Invalid groupId. Must be a string with at least 1 character." });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_GROUP_ID, groupId);
        }
    }
}
