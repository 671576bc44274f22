// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Server
{
    /// <summary>
    /// Cluster join-or-create: the lobby answers with the game-server push (600) naming the game
    /// server host of the settings, an access token and the zone; with no game server host set,
    /// with the load-balancer error push (1600).
    /// </summary>
    public sealed partial class GameServer
    {
        private void RegisterClusterHandlers()
        {
            On(0, BaseRequest.ClusterJoinOrCreateRequest, OnClusterJoinOrCreate);
        }

        private void OnClusterJoinOrCreate(Session s, Frame f)
        {
            if (string.IsNullOrEmpty(Settings.GameServerHost))
            {
                s.Send(0, PushKeys.LoadBalancerError, SOLLAVOObject.NewInstance());
                return;
            }

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutString(PushKeys.HOST, Settings.GameServerHost);
            o.PutString(PushKeys.ACCESS_TOKEN, Guid.NewGuid().ToString("N"));
            o.PutString(PushKeys.ZONE_NAME, Zone.Name);
            s.Send(0, BaseRequest.GameServerConnectionRequired, o);
        }
    }
}
