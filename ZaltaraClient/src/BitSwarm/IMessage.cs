/*
 * Describes a message by its id, object content, target controller, transport and encryption flag.
 */
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.BitSwarm
{
    interface IMessage
    {
        int Id { get; set; }
        ISFSObject Content { get; set; }
        int TargetController { get; set; }
        TransportType Transport { get; set; }
        bool IsEncrypted { get; set; }
    }
}
