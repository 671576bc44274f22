/*
 * Holds the string keys under which event parameters are stored in an ApiEvent's Params dictionary
 * and read back through GetParam. The fields are static readonly rather than const, so they can't
 * appear in switch case labels or attribute arguments, though comparing them by value works as
 * with any string.
 */
namespace Zaltara.Client.Core
{
    /// <summary>
    /// Defines a standardized list of all the event parameters employed by the ElneRenServer 3 client API.
    /// </summary>
    public class EventParam
    {
	    // COMMON
	    public static readonly string Success = "success";
	    /// <summary>
	    /// A listener that reads a key the event did not set gets null from GetParam rather than an
	    /// exception, because the lookup goes through TryGetValue.
	    /// </summary>
	    public static readonly string ExtParams = "extParams";
	    public static readonly string Cmd = "cmd";
	    public static readonly string Data = "data";
	    public static readonly string ErrorMessage = "errorMessage";
	    public static readonly string ErrorCode = "errorCode";
	
	    // CONNECTION
	    public static readonly string TxType = "txType";
	    public static readonly string DisconnectionReason = "disconnectionReason";
	
	    // ROOM
	    public static readonly string Room = "room";
	    public static readonly string User = "user";
	    public static readonly string UserList = "userList";
	
	    // BUDDIES
	    public static readonly string Buddy = "buddy";
	    public static readonly string IsItMe = "isItMe";
	    public static readonly string PlayerId = "playerId";
	
	    // GROUPS
	    public static readonly string GroupId = "groupId";
	
	    // USERS
	    public static readonly string UserCount = "userCount";
	    public static readonly string SpecCount = "specCount";
	
	    // OTHER
	    public static readonly string LagValue = "lagValue";
	    public static readonly string NewRooms = "newRooms";
	    public static readonly string ChangedVars = "changedVars";
	
	    // ZONES
	    public static readonly string ZoneName = "zoneName";
	    public static readonly string RoomList = "roomList";
	
	    // PRIVATE CHAT
	    public static readonly string OldName = "oldName";
	    public static readonly string WasLastJoined = "wasLastJoined";
	
	    // PULBIC CHAT
	    public static readonly string Sender = "sender";
	    
	    // Message and app event
	    public static readonly string Message = "message";
	    /// <summary>
	    /// Invitation has the same text as the SOLLAVOEvent.INVITATION type, but one is a parameter
	    /// key and the other an event type, and they are looked up in different dictionaries.
	    /// </summary>
	    public static readonly string Invitation = "invitation";
	    
	    // Invitation reply
	    public static readonly string Invitee = "invitee";
	    public static readonly string Reply = "reply";
	
	    // Buddy list/vars
	    public static readonly string BuddyList = "buddyList";
	    public static readonly string MyBuddyVars = "myBuddyVars";
	
	    // Game
	    public static readonly string AddedItems = "addedItems";
	    public static readonly string RemovedItems = "removedItems";
	    public static readonly string RemovedUsers = "removedUsers";
	    public static readonly string AddedUsers = "addedUsers";
	    
	    // Mmo Game
	    public static readonly string MMOItem = "mmoItem";
	
	    // LoadBalancingConfig
	    public static readonly string ClusterConfigData = "clusterConfigData";
	    public static readonly string ClusterUserName = "clusterUserName";
	    public static readonly string ClusterPassword = "clusterPassword";

        // Audio
        public static readonly string MyAudioStream = "myAudioStream";
        /// <summary>
        /// When an event built with releasable parameters has no listener for its type,
        /// EventDispatcher calls Release on each value that implements IReleasableEventParam. For
        /// an AudioFrame stored under this key, that hands its buffer back, and the frame is
        /// unusable afterwards.
        /// </summary>
        public static readonly string AudioFrame = "audioFrame";
        public static readonly string AudioStream = "audioStream";
        public static readonly string AudioStreams = "audioStreams";
        public static readonly string AudioAsset = "audioAsset";
    }
}
