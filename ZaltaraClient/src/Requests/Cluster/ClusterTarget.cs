/*
 * Immutable pair of a server id and a room id, both fixed at construction and exposed as read-only
 * properties.
 */
namespace Zaltara.Client.Requests.Cluster
{
	public class ClusterTarget
	{
		private readonly string serverId;

		private readonly int roomId;

		public ClusterTarget(string serverId, int roomId)
		{
			this.serverId = serverId;
			this.roomId = roomId;
		}

		public string ServerId
		{
			get
			{
				return serverId;
			}
		}

		public int RoomId
		{
			get
			{
				return roomId;
			}
		}
	}
}
