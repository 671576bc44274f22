namespace Zaltara.Client.Entities
{
    /// <summary>
    /// Represents basic user privilege
    /// </summary>
    public enum UserPrivileges : int
    {
        /// <summary>
        /// A connected user with no login. Guests can't take full part of 
        /// chats or games that require a persistent id.
        /// </summary>
        GUEST,

        /// <summary>
        /// A normal user: can login and take full part to SOLLAVO functionalities.
        /// </summary>
        STANDARD,


        /// <summary>
        /// a  moderator is allowed to use some administrative commands like kick and ban, room moderation, 
        /// user chat control and so on. He has all capabilities of a standard user.
        /// </summary>
        MODERATOR,


        /// <summary>
        /// He can do all a moderator can plus: restart the server, block IP addresses, view and modify server settings.
        /// </summary>
        ADMINISTRATOR
    }
}
