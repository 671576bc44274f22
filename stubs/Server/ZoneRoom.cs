// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>A room of the zone with its users, variables, bans and, in an MMO room, its items.</summary>
    internal sealed class ZoneRoom
    {
        public int Id;
        public string Name;
        public string GroupId = "default";
        public bool IsGame;
        public bool IsMMO;
        public string Password = "";
        public int MaxUsers = 20;
        public int MaxSpectators;
        /// <summary>Null for a room of the zone itself; the creator otherwise (removed when it empties).</summary>
        public ZoneUser Owner;

        public readonly List<ZoneUser> Users = new List<ZoneUser>();
        public readonly Dictionary<string, ISFSArray> Variables = new Dictionary<string, ISFSArray>();
        /// <summary>Banned user name -> until when.</summary>
        public readonly Dictionary<string, DateTime> Banned = new Dictionary<string, DateTime>();
        public readonly List<MMOItemState> Items = new List<MMOItemState>();
        /// <summary>MMO rooms: how far (on each axis) a user sees others and items.</summary>
        public Vec3D AoiSize = new Vec3D(100, 100, 0);

        public bool IsPasswordProtected
        {
            get { return Password.Length > 0; }
        }

        public int UserCount
        {
            get { return IsGame ? Users.Count(u => u.IsPlayer(this)) : Users.Count; }
        }

        public int SpectatorCount
        {
            get { return IsGame ? Users.Count(u => !u.IsPlayer(this)) : 0; }
        }
    }

    /// <summary>An item placed in an MMO room, with its variables and position.</summary>
    internal sealed class MMOItemState
    {
        public int Id;
        public Vec3D Position;
        public readonly Dictionary<string, ISFSArray> Variables = new Dictionary<string, ISFSArray>();
    }
}
