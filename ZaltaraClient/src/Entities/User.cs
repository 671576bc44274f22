using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// The User object represents a client logged in the Zone. It is the public surface of
    /// <see cref="BaseUser"/>; only the library changes its state.
    /// </summary>
    public interface User
    {
        int Id
        {
            get;
        }

        string Name
        {
            get;
        }

        /// <summary>
        /// One of the <see cref="UserPrivileges"/> values as an int.
        /// </summary>
        int PrivilegeId
        {
            get;
        }

        /// <summary>
        /// The player id in the room where the user was given one most recently.
        /// </summary>
        int PlayerId
        {
            get;
        }

        bool IsItMe
        {
            get;
        }

        bool IsPlayer
        {
            get;
        }

        bool IsSpectator
        {
            get;
        }

        bool IsGuest
        {
            get;
        }

        bool IsStandardUser
        {
            get;
        }

        bool IsModerator
        {
            get;
        }

        bool IsAdmin
        {
            get;
        }

        /// <summary>
        /// The entry point of the user in an MMORoom, or null outside of one.
        /// </summary>
        Vec3D AOIEntryPoint
        {
            get;
        }

        IUserManager UserManager
        {
            get;
        }

        /// <summary>
        /// The player id in the given room: above 0 for a player, -1 for a spectator, 0 when the
        /// room has no player ids for this user.
        /// </summary>
        int GetPlayerId(Room room);

        bool IsPlayerInRoom(Room room);

        bool IsSpectatorInRoom(Room room);

        bool IsJoinedInRoom(Room room);

        bool ContainsVariable(string varName);

        UserVariable GetVariable(string varName);

        IList<UserVariable> GetVariables();
    }
}
