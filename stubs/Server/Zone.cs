// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>
    /// The one zone of the stand-in, held in memory: rooms in two groups ("default" and "games"),
    /// the users logged in, and the open invitations. Callers hold the lock on this object.
    /// </summary>
    internal sealed class Zone
    {
        public readonly string Name;
        public readonly Dictionary<int, ZoneRoom> Rooms = new Dictionary<int, ZoneRoom>();
        public readonly Dictionary<int, ZoneUser> Users = new Dictionary<int, ZoneUser>();
        public readonly Dictionary<int, PendingInvitation> Invitations = new Dictionary<int, PendingInvitation>();

        private int nextRoomId = 1;
        private int nextUserId = 1;
        private int nextInvitationId = 1;
        private int guests;

        public Zone(string name)
        {
            Name = name;
            AddRoom(new ZoneRoom { Name = "Lobby", MaxUsers = 100 });
            AddRoom(new ZoneRoom { Name = "Chat", MaxUsers = 50 });
            AddRoom(new ZoneRoom { Name = "MMO Square", MaxUsers = 100, IsMMO = true });
            AddRoom(new ZoneRoom { Name = "Game 1", GroupId = "games", IsGame = true, MaxUsers = 2, MaxSpectators = 4 });

            ZoneRoom mmo = RoomByName("MMO Square");
            MMOItemState item = new MMOItemState { Id = 1, Position = new Vec3D(10, 10, 0) };
            mmo.Items.Add(item);
        }

        public ZoneRoom AddRoom(ZoneRoom room)
        {
            room.Id = nextRoomId++;
            Rooms[room.Id] = room;
            return room;
        }

        public ZoneRoom RoomByName(string name)
        {
            return Rooms.Values.FirstOrDefault(r => r.Name == name);
        }

        public ZoneRoom RoomById(int id)
        {
            return Rooms.TryGetValue(id, out ZoneRoom r) ? r : null;
        }

        public ZoneUser UserByName(string name)
        {
            return Users.Values.FirstOrDefault(u => u.Name == name);
        }

        public ZoneUser UserById(int id)
        {
            return Users.TryGetValue(id, out ZoneUser u) ? u : null;
        }

        public ZoneUser AddUser(string name)
        {
            ZoneUser u = new ZoneUser { Id = nextUserId++, Name = name };
            Users[u.Id] = u;
            return u;
        }

        public string NextGuestName()
        {
            return "Guest#" + (++guests);
        }

        public int NextInvitationId()
        {
            return nextInvitationId++;
        }

        /// <summary>Users that see a room in their list: those subscribed to its group.</summary>
        public IEnumerable<ZoneUser> Subscribers(ZoneRoom room)
        {
            return Users.Values.Where(u => u.Groups.Contains(room.GroupId));
        }
    }

    /// <summary>An invitation waiting for the invitees' replies.</summary>
    internal sealed class PendingInvitation
    {
        public int Id;
        public ZoneUser Inviter;
        public readonly HashSet<int> Invitees = new HashSet<int>();
        public DateTime Expires;
    }
}
