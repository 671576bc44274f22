namespace Zaltara.Client.Exceptions
{
    /// <summary>
    /// Error codes the server sends in an error reply. Each value is the number on the wire, so a
    /// value must not change on the client alone. SOLLAVOErrorCodes holds the message of each.
    /// </summary>
    public enum SOLLAVOErrorCode : short
    {
        // Generic
        INVALID_REQUEST = 1,
        NOT_LOGGED_IN = 2,
        NOT_ENOUGH_PERMISSION = 3,

        // Login
        LOGIN_BAD_USER_NAME = 10,
        LOGIN_BAD_PASSWORD = 11,
        LOGIN_ALREADY_LOGGED = 12,
        LOGIN_ZONE_UNKNOWN = 13,

        // Rooms
        ROOM_NAME_TAKEN = 20,
        ROOM_FULL = 21,
        ROOM_WRONG_PASSWORD = 22,
        ROOM_NOT_FOUND = 23,
        ROOM_NOT_JOINED = 24,
        ROOM_BANNED = 26,
        ROOM_GROUP_ALREADY_SUBSCRIBED = 27,
        ROOM_GROUP_NOT_SUBSCRIBED = 28,

        // Buddy list
        BUDDY_LIST_NOT_INITED = 40,
        BUDDY_ALREADY_IN_LIST = 42,
        BUDDY_NOT_FOUND = 43,

        // Invitations
        INVITATION_NOT_FOUND = 50
    }
}
