/*
 * Contract for a channel that accepts received UDP data and sends RDP packets.
 */
using Zaltara.Client.BitSwarm.Rdp.Data;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    interface Channel
    {
        void DataReceived(UDPData data);

        void SendData(RDPacket data);

    }
}
