using System.Collections.Generic;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// RoomManager interface. Provides the client API to manage Room objects.<br/>
    /// Developers never need to instantiate this class manually. A reference to the Room Manager is available in all instances of the Room class.
    /// </summary>
    public interface IRoomManager
    {
        /// <summary>
        /// Returns true if the specified Group exists in the client list.
        /// </summary>
        /// <param name="groupId">the Room Group</param>
        bool ContainsGroup(string groupId);


        /// <summary>
        /// Returns true if a specified Room exists in the client list. 
        /// </summary>
        /// <param name="id">the Room ID</param>
        bool ContainsRoom(int id);

        /// <summary>
        /// Returns true if the specified Room exists in the client list.
        /// </summary>
        /// <param name="name">the Room name</param>
        bool ContainsRoom(string name);


        /// <summary>
        /// Returns true if the Room id belongs to the specified Group.
        /// </summary>
        /// <param name="id">the Id of the Room</param>
        /// <param name="groupId">the Group that should be checked</param>
        bool ContainsRoomInGroup(int id, string groupId);

        /// <summary>
        /// Returns true if the Room name belongs to the specified Group.
        /// </summary>
        /// <param name="name">the name of the Room</param>
        /// <param name="groupId">the Group that should be checked</param>
        bool ContainsRoomInGroup(string name, string groupId);


        /// <summary>
        /// Returns the Room object with the specified id.
        /// </summary>
        /// <param name="id">the Room ID</param>
        Room GetRoomById(int id);


        /// <summary>
        /// Returns the Room object by the specified name.
        /// </summary>
        /// <param name="name">the Room name</param>
        Room GetRoomByName(string name);

        /// <summary>
        /// Returns a list of groups the Rooms are assigned to.
        /// </summary>
        IList<string> GetRoomGroups();


        /// <summary>
        /// Returns a list of all Rooms.
		/// <para>
		/// The Rooms are returned in a random order.
		/// </para>
		/// </summary>
        IList<Room> GetRoomList();


        /// <summary>
        /// Returns a list of Room objects for a specified Group.
        /// </summary>
        /// <param name="groupId">The Group that the Room belongs to.</param>
        IList<Room> GetRoomListFromGroup(string groupId);


        /// <summary>
        /// Returns a list of cached Room instances that have been joined by the user.
        /// </summary>
        IList<Room> GetJoinedRooms();


        /// <summary>
        /// Returns a list of all the rooms joined by a specified user.
        /// </summary>
        /// <param name="user">A user object.</param>
        IList<Room> GetUserRooms(User user);

        /// <summary>
        /// The total number of visible Rooms in the connection Zone.
        /// </summary>
        int RoomCount
        {
            // This counts visible Rooms only, so do not assume it equals GetRoomList().Count.
            get;
        }


    }
}
