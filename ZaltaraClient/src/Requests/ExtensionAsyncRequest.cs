/*
 * Extension call request whose constructor forwards every argument unchanged to the base, and
 * whose Execute adds one extra marker key to the base payload.
 */
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
namespace Zaltara.Client.Requests
{

    public sealed class ExtensionAsyncRequest : ExtensionRequest
    {
        internal static readonly string KEY_ASYNC = "a";

        public ExtensionAsyncRequest(
            string extCmd,
            ISFSObject parameters = null, Room room = null,
            TransportType txType = TransportType.TCP) :
            base(extCmd, parameters, room, txType)

        {
        }

        internal override void Execute(ElneRen sollavo)
        {
            base.Execute(sollavo);
            // Only the key's presence matters; it is added after the base fields.
            sfso.PutNull(KEY_ASYNC);
        }
    }

}
