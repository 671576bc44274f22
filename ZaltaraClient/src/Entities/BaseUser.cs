/*
 * Declares the abstract contract a user implementation fulfils on top of User: identity, privilege
 * flags, per-room player ids and user variables. The public members only read state, while the
 * internal setters and the internal SetPlayerId, RemovePlayerId, SetVariable and SetVariables
 * methods let code in this assembly change it.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Entities
{
	public abstract class BaseUser : User
	{
		public abstract int Id{ get; }

		public abstract string Name{ get; }

		public abstract int PrivilegeId { get; internal set; }

		public abstract int PlayerId{ get; }

		public abstract bool IsItMe { get; }

		public abstract bool IsPlayer { get; }

		public abstract bool IsSpectator { get; }

		public abstract bool IsGuest { get; }

		public abstract bool IsStandardUser { get; }

		public abstract bool IsModerator { get; }

		public abstract bool IsAdmin { get; }

		public abstract Vec3D AOIEntryPoint { get; internal set; }

		public abstract int GetPlayerId(Room room);

		public abstract bool IsPlayerInRoom(Room room);

		public abstract bool IsSpectatorInRoom(Room room);

		public abstract bool IsJoinedInRoom(Room room);

		public abstract bool ContainsVariable(string varName);

		public abstract UserVariable GetVariable(string varName);

		public abstract IList<UserVariable> GetVariables();

		/// <summary>
		/// Takes a room alongside the id, pairing with GetPlayerId(room) for reading and
		/// RemovePlayerId(room) for clearing the id in that room.
		/// </summary>
		internal abstract void SetPlayerId(int id, Room room);

		internal abstract void RemovePlayerId(Room room);

		internal abstract void SetVariable(UserVariable var);

		internal abstract void SetVariables(IList<UserVariable> variables);

		public abstract IUserManager UserManager { get; internal set; }
	}
}
