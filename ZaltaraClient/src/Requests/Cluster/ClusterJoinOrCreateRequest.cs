using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests.Cluster
{
    /// <summary>
    /// Asks the lobby for a game room on a game server: one of the groups' rooms that matches the
    /// expression, or a new room with the settings. The answer is the push that tells the client
    /// which game server to connect to.
    /// </summary>
    public sealed class ClusterJoinOrCreateRequest : BaseRequest
    {
        internal static readonly string KEY_MATCH_EXPRESSION = "me";
        internal static readonly string KEY_GROUP_LIST = "gl";
        internal static readonly string KEY_ROOM_SETTINGS = "rs";

        private readonly MatchExpression matchExpression;
        private readonly IList<string> groupList;
        private readonly RoomSettings settings;

        /// <summary>
        /// A null expression accepts any room of the groups; a null group list searches every
        /// group.
        /// </summary>
        public ClusterJoinOrCreateRequest(MatchExpression matchExpression, IList<string> groupList, RoomSettings settings) : base(BaseRequest.ClusterJoinOrCreateRequest)
        {
            this.matchExpression = matchExpression;
            this.groupList = groupList;
            this.settings = settings;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            CreateRoomRequest.ValidateSettings(settings, errors);

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("ClusterJoinOrCreate request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            if (matchExpression != null)
            {
                sfso.PutSOLLAVOArray(KEY_MATCH_EXPRESSION, matchExpression.ToSOLLAVOArray());
            }

            if (groupList != null)
            {
                sfso.PutStringArray(KEY_GROUP_LIST, groupList);
            }

            // The settings travel as a nested object with the keys of CreateRoomRequest.
            ISFSObject roomSettings = SOLLAVOObject.NewInstance();
            CreateRoomRequest.PutSettings(roomSettings, settings);
            sfso.PutSOLLAVOObject(KEY_ROOM_SETTINGS, roomSettings);
        }
    }
}
