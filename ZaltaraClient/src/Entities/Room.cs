using System.Collections.Generic;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// The Room object represents a ElneRenServer Room. ElneRen clients connect and interact
    /// by joining Rooms and chatting or playing in them. To be able to join a Room, a client must be
    /// logged in. <br/>
    /// When a client receives a reference to a Room object it can query the instance to find information about the
    /// Room's properties. A client can also query a Room for the User list, or player list if it's a game Room. 
    /// <br />
    /// All instances of the Room class are managed. They are automatically instantiated when the client joins a Room,
    /// and cleaned up when the client leaves the Room. Developers are not supposed to instantiate Room objects directly. 
    /// </summary>
    public interface Room
    {
        /// <summary>
        /// IRoomManager.GetRoomById and ContainsRoom(int) look Rooms up by this value.
        /// </summary>
        int Id
        {
            get;
        }

        /// <summary>
        /// IRoomManager.GetRoomByName and ContainsRoom(string) look Rooms up by this value.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// The name of the group the Room is assigned to. 
        /// </summary>
        string GroupId
        {
            get;
        }

        /// <summary>
        /// Tells whether this client has joined the Room. IRoomManager.GetJoinedRooms lists the
        /// joined Rooms.
        /// </summary>
        bool IsJoined
        {
            get;
        }


        /// <summary>
        ///  True if the Room is a game room. Despite its name, the Room does not need to be a Game Room in order to use this property.
        /// </summary>
        bool IsGame
        {
            get;
        }

        bool IsHidden
        {
            get;
        }

        bool IsPasswordProtected
        {
            get;
        }

        /// <summary>
        /// Returns the total number of users in the Room
        /// </summary>
        int UserCount
        {
            get;
        }

        /// <summary>
        /// Spectators have a separate limit in MaxSpectators.
        /// </summary>
        int MaxUsers
        {
            get;
        }

        int SpectatorCount
        {
            get;
        }

        int MaxSpectators
        {
            get;
        }

        /// <summary>
        /// Capacity is its own property. Read it directly rather than adding MaxUsers and
        /// MaxSpectators yourself.
        /// </summary>
        int Capacity
        {
            get;
        }

        IList<User> UserList
        {
            get;
        }

        /// <summary>
        /// UserList holds everyone in the Room. PlayerList and SpectatorList split it, as described
        /// for game Rooms above.
        /// </summary>
        IList<User> PlayerList
        {
            get;
        }

        IList<User> SpectatorList
        {
            get;
        }


        /// <summary>
        /// Returns a reference to the client manager that manages the Rooms
        /// </summary>
        IRoomManager RoomManager
        {
            get;
        }

        /// <summary>
        /// Indicates if Audio streaming is allowed in the room
        /// </summary>
        bool IsAudioStreamingAllowed
        {
            get;
        }



        /// <summary>
        /// Returns true if the specified user is part of the Room
        /// </summary>
        /// <param name="user">the User object to be verified</param>
        bool ContainsUser(User user);

        /// <summary>
        /// Returns the User instance with the specified name, or null if such User doesn't exist in Room.
        /// </summary>
        User GetUserByName(string name);

        /// <summary>
        /// Returns the User instance with the specified ID, or null if such User does not exist in Room.
        /// </summary>
        User GetUserById(int id);

        /// <summary>
		/// Returns true if a variable with the specified name exists in the Room instance
		/// </summary>
        bool ContainsVariable(string varName);

        /// <summary>
        /// Returns a Room variable
        /// </summary>
        RoomVariable GetVariable(string varName);

        /// <summary>
        /// Returns a List containing the Room variables
        /// </summary>
        IList<RoomVariable> GetVariables();



    }
}
