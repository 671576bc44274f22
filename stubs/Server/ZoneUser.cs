// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>A user of the zone, created at login, gone at logout or when its session is dropped for good.</summary>
    internal sealed class ZoneUser
    {
        public int Id;
        public string Name;
        public short PrivilegeId;
        public Session Session;
        /// <summary>When the session dropped and the user waits for a reconnection; null while connected.</summary>
        public DateTime? DroppedAt;

        public readonly List<ZoneRoom> Rooms = new List<ZoneRoom>();
        /// <summary>Room id -> player id in game rooms; -1 or absent = spectator.</summary>
        public readonly Dictionary<int, int> PlayerIds = new Dictionary<int, int>();
        /// <summary>Variable name -> the variable array as the client sent it.</summary>
        public readonly Dictionary<string, ISFSArray> Variables = new Dictionary<string, ISFSArray>();
        public readonly HashSet<string> Groups = new HashSet<string>();

        public bool BuddyListInited;
        public bool BuddyOnline = true;
        /// <summary>Buddy name -> blocked.</summary>
        public readonly Dictionary<string, bool> Buddies = new Dictionary<string, bool>();
        public readonly Dictionary<string, ISFSArray> BuddyVariables = new Dictionary<string, ISFSArray>();

        /// <summary>Position in the MMO room it is in (x, y, z), null until set.</summary>
        public Vec3D Position;
        /// <summary>Ids of the users and items this user currently sees in its MMO room.</summary>
        public readonly HashSet<int> SeenUsers = new HashSet<int>();
        public readonly HashSet<int> SeenItems = new HashSet<int>();

        public bool IsPlayer(ZoneRoom room)
        {
            return PlayerIds.TryGetValue(room.Id, out int p) && p > 0;
        }

        public void Send(int controller, int action, ISFSObject obj)
        {
            if (Session != null)
                Session.Send(controller, action, obj);
        }
    }
}
