namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Who receives a moderator or admin message: one user, the users of a room, of a room group,
    /// or of the whole zone. Target is the User, the Room, the group id or null, to match Mode.
    /// </summary>
    public class MessageRecipientMode
    {
        public const int TO_USER = 0;
        public const int TO_ROOM = 1;
        public const int TO_GROUP = 2;
        public const int TO_ZONE = 3;

        private readonly int mode;
        private readonly object target;

        public MessageRecipientMode(int mode, object target)
        {
            this.mode = mode;
            this.target = target;
        }

        public int Mode => mode;

        public object Target => target;
    }
}
