/*
 * Shape of an outgoing request: controller and action ids, untyped content, transport, and flags
 * for encryption and raw payload; IsTcp and IsUdp are read-only.
 */
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.BitSwarm.IO
{
    public interface IRequest
    {
        byte ControllerId { get; set; }
        short Id { get; set; }
        object Content { get; set; }
        TransportType Transport { get; set; }
        bool IsEncrypted { get; set; }
        bool IsRaw { get; set; }
        bool IsTcp { get; }
        bool IsUdp { get; }
    }
}
