using System.Collections.Generic;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// Holds the users known to the client in the zone, by id and by name. A user stays while any
    /// room held by the room manager still contains it; the current user (IsItMe) stays for the
    /// whole session, so lookups by my id keep resolving to ElneRen.MySelf.
    /// </summary>
    internal abstract class BaseUserManager : IUserManager
    {
        protected readonly ElneRen sollavo;
        protected readonly object locker = new object();
        protected readonly Dictionary<int, User> usersById = new Dictionary<int, User>();
        protected readonly Dictionary<string, User> usersByName = new Dictionary<string, User>();

        protected BaseUserManager(ElneRen sollavo)
        {
            this.sollavo = sollavo;
        }

        public IList<User> UserList
        {
            get
            {
                lock (locker)
                {
                    return new List<User>(usersById.Values);
                }
            }
        }

        public int UserCount
        {
            get
            {
                lock (locker)
                {
                    return usersById.Count;
                }
            }
        }

        public bool ContainsUserName(string name)
        {
            lock (locker)
            {
                return usersByName.ContainsKey(name);
            }
        }

        public bool ContainsUserId(int id)
        {
            lock (locker)
            {
                return usersById.ContainsKey(id);
            }
        }

        public bool ContainsUser(User user)
        {
            lock (locker)
            {
                return usersById.TryGetValue(user.Id, out User held) && held == user;
            }
        }

        public User GetUserByName(string name)
        {
            lock (locker)
            {
                return usersByName.TryGetValue(name, out User user) ? user : null;
            }
        }

        public User GetUserById(int id)
        {
            lock (locker)
            {
                return usersById.TryGetValue(id, out User user) ? user : null;
            }
        }

        internal void AddUser(User user)
        {
            lock (locker)
            {
                usersById[user.Id] = user;
                usersByName[user.Name] = user;
            }
        }

        /// <summary>
        /// Called once the user left a room (or every room): the user is dropped only when no held
        /// room contains it any more, and never when it is the current user.
        /// </summary>
        internal void RemoveUser(User user)
        {
            if (user.IsItMe || sollavo.BaseRoomManager.GetUserRooms(user).Count > 0)
                return;

            lock (locker)
            {
                usersById.Remove(user.Id);
                usersByName.Remove(user.Name);
            }
        }
    }
}
