/*
 * Read-only view of an incoming message: controller and action ids, object or raw content, its
 * transport and the derived TCP and UDP flags.
 */
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.BitSwarm.IO
{
    interface IResponse
    {
        int ControllerId { get; }
        short Id { get; }
        ISFSObject Content { get; }
        byte[] RawContent { get; }
        TransportType TransportType { get; }
        bool IsRaw { get; }
        bool IsTcp { get; }
        bool IsUdp { get; }
    }
}
