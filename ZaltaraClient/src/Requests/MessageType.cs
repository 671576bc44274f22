namespace Zaltara.Client.Requests
{
    /// <summary>
    /// The message kinds as int constants, for switches over the type byte of a message. The values
    /// are those of GenericMessageType.
    /// </summary>
    public static class MessageType
    {
        public const int PublicMessage = (int)GenericMessageType.PUBLIC_MSG;
        public const int PrivateMessage = (int)GenericMessageType.PRIVATE_MSG;
        public const int ModeratorMessage = (int)GenericMessageType.MODERATOR_MSG;
        public const int AdminMessage = (int)GenericMessageType.ADMIN_MSG;
        public const int Objectmessage = (int)GenericMessageType.OBJECT_MSG;
        public const int BuddyMessage = (int)GenericMessageType.BUDDY_MSG;
    }
}
