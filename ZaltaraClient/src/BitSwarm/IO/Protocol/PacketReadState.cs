/*
 * States of reading an incoming packet: new packet, size, size fragment, data.
 */
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    enum PacketReadState
    {
        WaitNewPacket,
        WaitDataSize,
        WaitDataSizeFragment,
        WaitData,

    }
   
}
