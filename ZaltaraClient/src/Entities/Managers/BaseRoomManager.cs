using System.Collections.Generic;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// Holds the rooms known to the client, by id and by name, and the subscribed room groups.
    /// A room whose group is subscribed is managed: it is listed in its group and stays after the
    /// client leaves it. A joined room of another group is unmanaged: it is in no group list and
    /// is dropped when the client leaves it (see ResUserExitRoom).
    /// </summary>
    internal abstract class BaseRoomManager : IRoomManager
    {
        protected readonly ElneRen sollavo;
        protected readonly object locker = new object();
        protected readonly Dictionary<int, BaseRoom> roomsById = new Dictionary<int, BaseRoom>();
        protected readonly Dictionary<string, BaseRoom> roomsByName = new Dictionary<string, BaseRoom>();
        protected readonly List<string> groups = new List<string>();

        protected BaseRoomManager(ElneRen sollavo)
        {
            this.sollavo = sollavo;
        }

        public int RoomCount
        {
            get
            {
                // Hidden rooms are held but not counted
                lock (locker)
                {
                    int count = 0;
                    foreach (BaseRoom room in roomsById.Values)
                    {
                        if (!room.IsHidden)
                            count++;
                    }
                    return count;
                }
            }
        }

        public bool ContainsGroup(string groupId)
        {
            lock (locker)
            {
                return groups.Contains(groupId);
            }
        }

        public bool ContainsRoom(int id)
        {
            lock (locker)
            {
                return roomsById.ContainsKey(id);
            }
        }

        public bool ContainsRoom(string name)
        {
            lock (locker)
            {
                return roomsByName.ContainsKey(name);
            }
        }

        public bool ContainsRoomInGroup(int id, string groupId)
        {
            lock (locker)
            {
                return roomsById.TryGetValue(id, out BaseRoom room) && room.GroupId == groupId;
            }
        }

        public bool ContainsRoomInGroup(string name, string groupId)
        {
            lock (locker)
            {
                return roomsByName.TryGetValue(name, out BaseRoom room) && room.GroupId == groupId;
            }
        }

        public Room GetRoomById(int id)
        {
            lock (locker)
            {
                return roomsById.TryGetValue(id, out BaseRoom room) ? room : null;
            }
        }

        public Room GetRoomByName(string name)
        {
            lock (locker)
            {
                return roomsByName.TryGetValue(name, out BaseRoom room) ? room : null;
            }
        }

        public IList<string> GetRoomGroups()
        {
            lock (locker)
            {
                return new List<string>(groups);
            }
        }

        public IList<Room> GetRoomList()
        {
            lock (locker)
            {
                return new List<Room>(roomsById.Values);
            }
        }

        /// <summary>
        /// The managed rooms of the group: empty for a group that is not subscribed.
        /// </summary>
        public IList<Room> GetRoomListFromGroup(string groupId)
        {
            lock (locker)
            {
                List<Room> list = new List<Room>();
                foreach (BaseRoom room in roomsById.Values)
                {
                    if (room.IsManaged && room.GroupId == groupId)
                        list.Add(room);
                }
                return list;
            }
        }

        /// <summary>
        /// Every joined room, whatever its group.
        /// </summary>
        public IList<Room> GetJoinedRooms()
        {
            lock (locker)
            {
                List<Room> list = new List<Room>();
                foreach (BaseRoom room in roomsById.Values)
                {
                    if (room.IsJoined)
                        list.Add(room);
                }
                return list;
            }
        }

        public IList<Room> GetUserRooms(User user)
        {
            lock (locker)
            {
                List<Room> list = new List<Room>();
                foreach (BaseRoom room in roomsById.Values)
                {
                    if (room.ContainsUser(user))
                        list.Add(room);
                }
                return list;
            }
        }

        /// <summary>
        /// Stores the room, replacing a held room of the same id. When its group is not subscribed,
        /// the group is subscribed if addGroupIfMissing, otherwise the room is kept unmanaged.
        /// </summary>
        internal void AddRoom(BaseRoom room, bool addGroupIfMissing = true)
        {
            lock (locker)
            {
                if (roomsById.TryGetValue(room.Id, out BaseRoom old))
                {
                    roomsByName.Remove(old.Name);
                }

                roomsById[room.Id] = room;
                roomsByName[room.Name] = room;

                if (!groups.Contains(room.GroupId) && addGroupIfMissing)
                {
                    groups.Add(room.GroupId);
                }

                room.IsManaged = groups.Contains(room.GroupId);
            }
        }

        /// <summary>
        /// Adds the rooms of a login or group subscription list. Rooms already held are kept (they
        /// may be joined and hold users) and become managed.
        /// </summary>
        internal void UpdateRoomList(ISFSArray roomList)
        {
            for (int i = 0; i < roomList.Size(); i++)
            {
                BaseRoom room = SOLLAVORoom.FromSOLLAVOArray(roomList.GetSOLLAVOArray(i));
                room.RoomManager = this;

                lock (locker)
                {
                    if (roomsById.TryGetValue(room.Id, out BaseRoom held))
                    {
                        room = held;
                    }

                    AddRoom(room);
                }
            }
        }

        internal void AddGroup(string groupId)
        {
            lock (locker)
            {
                if (!groups.Contains(groupId))
                {
                    groups.Add(groupId);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the group and drops its rooms, except the joined ones, which become
        /// unmanaged and go when the client leaves them.
        /// </summary>
        internal void RemoveGroup(string groupId)
        {
            lock (locker)
            {
                groups.Remove(groupId);

                foreach (BaseRoom room in new List<BaseRoom>(roomsById.Values))
                {
                    if (room.GroupId != groupId)
                        continue;

                    if (room.IsJoined)
                    {
                        room.IsManaged = false;
                    }
                    else
                    {
                        RemoveRoom(room);
                    }
                }
            }
        }

        internal void RemoveRoom(BaseRoom room)
        {
            lock (locker)
            {
                roomsById.Remove(room.Id);
                roomsByName.Remove(room.Name);
            }
        }

        /// <summary>
        /// Removes the user from every room held.
        /// </summary>
        internal void RemoveUser(User user)
        {
            lock (locker)
            {
                foreach (BaseRoom room in roomsById.Values)
                {
                    if (room.ContainsUser(user))
                        room.RemoveUser(user);
                }
            }
        }

        internal void ChangeRoomName(BaseRoom room, string newName)
        {
            lock (locker)
            {
                roomsByName.Remove(room.Name);
                room.Name = newName;
                roomsByName[newName] = room;
            }
        }

        internal void ChangeRoomPasswordState(BaseRoom room, bool isPassProtected)
        {
            room.IsPasswordProtected = isPassProtected;
        }

        internal void ChangeRoomCapacity(BaseRoom room, int maxUsers, int maxSpect)
        {
            room.MaxUsers = maxUsers;
            room.MaxSpectators = maxSpect;
        }
    }
}
