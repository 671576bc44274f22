/*
 * Pairs a fixed packet header with a body buffer that can be replaced after construction; the
 * buffer is typed as object, so callers decide what it holds.
 */
using System;
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    /// <summary>
    /// The data in the packet is sent and received
    /// </summary>
    class PendingPacket
    {
        private readonly PacketHeader header;
        private Object buffer;

        public PendingPacket(PacketHeader header)
        {
            this.header = header;
        }

        public PacketHeader Header
        {
            get
            {
                return header;
            }
        }

        public object Buffer
        {
            get
            {
                return buffer;
            }	
            set
            {
                this.buffer = value;
            }
        }
        
        /// <summary>
        /// Appends the buffer's own ToString after the header dump, or nothing when the buffer is
        /// null.
        /// </summary>
        public override String ToString()
        {
            return header.ToString() + buffer;
        }
    }
}
