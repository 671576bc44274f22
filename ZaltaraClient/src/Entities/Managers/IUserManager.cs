using System.Collections.Generic;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// UserManager interface. Provides the client API to manage User objects.
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// Checks whether a user with the specified name is present in the client list.
        /// </summary>
        /// <param name="name">The user name.</param>
        public bool ContainsUserName(string name);


        /// <summary>
        /// Checks whether a user with the specified id is present in the client.
        /// </summary>
        /// <param name="id">The user's id.</param>
        public bool ContainsUserId(int id);


        /// <summary>
        /// Checks whether the specified user is present in the client.
        /// </summary>
        /// <param name="user">The user</param>
        public bool ContainsUser(User user);


        /// <summary>
        /// Returns a User instance by name.
        /// </summary>
        /// <param name="name">The user name.</param>
        public User GetUserByName(string name);


        /// <summary>
        /// Returns a User by id.
        /// </summary>
        /// <param name="id">The user's id.</param>
        public User GetUserById(int id);


        /// <summary>
        /// Retrieves all known users in the current zone and regardless of the rooms they joined.
        /// </summary>
        public IList<User> UserList
        {
            // This covers the whole zone. Room.UserList gives the users of a single Room.
            get;
        }


        /// <summary>
        /// Returns the total number of known users in the current zone.
        /// </summary>
        public int UserCount
        {
            // This is the zone-wide count. Room.UserCount counts one Room only.
            get;
        }
    }
}
