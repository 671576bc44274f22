/*
 * Reads the disconnection reason byte stored under "dr" and disconnects the client with the reason
 * ClientDisconnectionReason maps it to. There is no success check.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Util;

namespace Zaltara.Client.Controllers.System
{
    class ResClientDisconnect : BaseResponseHandler
    {
        private static readonly string KEY_DISCONN_REASON = "dr";

        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            int reasonId = resp.Content.GetByte(KEY_DISCONN_REASON).Value;
            sollavo.BitSwarm.Disconnect(ClientDisconnectionReason.GetReason(reasonId));
        }
    }
}
