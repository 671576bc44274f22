/*
 * Names the event types that SOLLAVOEvent instances carry, each a string that EventDispatcher uses
 * as the key for finding listeners. A listener registered with AddEventListener under one of these
 * constants receives every event whose Type equals it, whatever ApiEvent subclass carries it,
 * since the lookup is by string alone.
 */
using System.Collections.Generic;

namespace Zaltara.Client.Core
{
    /// <summary>
    /// Defines constants for connection, session, room, message, invitation, MMO and lag events.
    /// </summary>
    public class SOLLAVOEvent : ApiEvent
    {
        /// <summary>
        /// Listener lookups use the dictionary's default string comparer, so the text must match
        /// exactly, case included: a listener registered under "Connection" is not found for an
        /// event of type "connection".
        /// </summary>
        public static readonly string CONNECTION = "connection";
        public static readonly string CONNECTION_LOST = "connectionLost";
        public static readonly string CONNECTION_RETRY = "connectionRetry";
        public static readonly string CONNECTION_RESUME = "connectionResume";
        public static readonly string UDP_CONNECTION = "udpConnection";
        public static readonly string UDP_CONNECTION_LOST = "udpConnectionLost";

        public static readonly string LOGIN = "login";
        public static readonly string LOGIN_ERROR = "loginError";
        public static readonly string LOGOUT = "logout";

        public static readonly string ROOM_ADD = "roomAdd";
        public static readonly string ROOM_REMOVE = "roomRemove";
        public static readonly string ROOM_CREATION_ERROR = "roomCreationError";
        /// <summary>
        /// Each failure has its own type, so a listener for ROOM_JOIN is not called for
        /// ROOM_JOIN_ERROR, and code waiting on either outcome must register for both.
        /// </summary>
        public static readonly string ROOM_JOIN = "roomJoin";
        public static readonly string ROOM_JOIN_ERROR = "roomJoinError";
        public static readonly string USER_ENTER_ROOM = "userEnterRoom";
        public static readonly string USER_EXIT_ROOM = "userExitRoom";
        public static readonly string USER_COUNT_CHANGE = "userCountChange";
        public static readonly string ROOM_NAME_CHANGE = "roomNameChange";
        public static readonly string ROOM_NAME_CHANGE_ERROR = "roomNameChangeError";
        public static readonly string ROOM_PASSWORD_STATE_CHANGE = "roomPasswordStateChange";
        public static readonly string ROOM_PASSWORD_STATE_CHANGE_ERROR = "roomPasswordStateChangeError";
        public static readonly string ROOM_CAPACITY_CHANGE = "roomCapacityChange";
        public static readonly string ROOM_CAPACITY_CHANGE_ERROR = "roomCapacityChangeError";
        public static readonly string ROOM_GROUP_SUBSCRIBE = "roomGroupSubscribe";
        public static readonly string ROOM_GROUP_SUBSCRIBE_ERROR = "roomGroupSubscribeError";
        public static readonly string ROOM_GROUP_UNSUBSCRIBE = "roomGroupUnsubscribe";
        public static readonly string ROOM_GROUP_UNSUBSCRIBE_ERROR = "roomGroupUnsubscribeError";
        public static readonly string PLAYER_TO_SPECTATOR = "playerToSpectator";
        public static readonly string PLAYER_TO_SPECTATOR_ERROR = "playerToSpectatorError";
        public static readonly string SPECTATOR_TO_PLAYER = "spectatorToPlayer";
        public static readonly string SPECTATOR_TO_PLAYER_ERROR = "spectatorToPlayerError";
        public static readonly string ROOM_FIND_RESULT = "roomFindResult";
        public static readonly string USER_FIND_RESULT = "userFindResult";

        /// <summary>
        /// Nothing here ties a type to the parameter keys its events carry. Listeners read values
        /// through the EventParam keys and get null for any key the event did not set.
        /// </summary>
        public static readonly string PUBLIC_MESSAGE = "publicMessage";
        public static readonly string PRIVATE_MESSAGE = "privateMessage";
        public static readonly string MODERATOR_MESSAGE = "moderatorMessage";
        public static readonly string ADMIN_MESSAGE = "adminMessage";
        public static readonly string OBJECT_MESSAGE = "objectMessage";
        public static readonly string EXTENSION_RESPONSE = "extensionResponse";
        public static readonly string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public static readonly string USER_VARIABLES_UPDATE = "userVariablesUpdate";

        public static readonly string INVITATION = "invitation";
        public static readonly string INVITATION_REPLY = "invitationReply";
        public static readonly string INVITATION_REPLY_ERROR = "invitationReplyError";

        public static readonly string PROXIMITY_LIST_UPDATE = "proximityListUpdate";
        public static readonly string MMOITEM_VARIABLES_UPDATE = "mmoItemVariablesUpdate";

        public static readonly string PING_PONG = "pingPong";

        /// <summary>
        /// The constructor leaves hasReleasableParams false, so when no listener exists for the
        /// type the dispatcher returns without releasing any parameter values. A null dictionary
        /// becomes an empty one, and ToString upper-cases the type: a roomJoin event with two
        /// parameters prints as SOLLAVOEvent.ROOMJOIN (2 params).
        /// </summary>
        internal SOLLAVOEvent(string type, IDictionary<string, object> parameters) : base(type, parameters) { }
    }
}
