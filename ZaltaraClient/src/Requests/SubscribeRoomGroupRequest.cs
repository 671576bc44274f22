/*
 * Subscribes to one room group by sending its id under KEY_GROUP_ID. The id must have at least one
 * character, or Validate throws before anything is sent.
 */
using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Subscribes a room group; the reply lists the rooms of that group under KEY_ROOM_LIST.
    /// </summary>
    public sealed class SubscribeRoomGroupRequest : BaseRequest
    {
        internal static readonly string KEY_GROUP_ID = "g";
        internal static readonly string KEY_ROOM_LIST = "rl";

        private readonly string groupId;

        public SubscribeRoomGroupRequest(string groupId) : base(BaseRequest.SubscribeRoomGroup)
        {
            this.groupId = groupId;
        }

        internal override void Validate(ElneRen sollavo)
        {
            // Only null and zero length are refused; a string of spaces passes because its length
            // is above zero.
            if (groupId == null || groupId.Length == 0)
            {
                throw new SOLLAVOValidationException("SubscribeGroup request Error", new List<string> { "Invalid groupId. Must be a string with at least 1 character." });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_GROUP_ID, groupId);
        }
    }
}
