/*
 * Holds the four flags of the one-byte packet header plus an expected body length.
 * ProtocolUtils.EncodePacketHeader and DecodePacketHeader convert the flags to and from that byte,
 * and UdpIOHandler reads them to decide on decryption and decompression. Only the compression flag
 * is fixed at construction; the others can be changed afterwards.
 */
using System;
using System.Text;

namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    /// <summary>
    /// Packetheader format describes
    /// </summary>
    class PacketHeader
    {
        /// <summary>
        /// Read-only after construction, unlike the other three flags.
        /// </summary>
        private readonly bool isCompressed;
        private bool isEncrypted;
        /// <summary>
        /// Stays -1 until a length is assigned through ExpectedLen, since the constructor never
        /// sets it.
        /// </summary>
        private int expectedLen = -1;
        /// <summary>
        /// Carried in header bit 0x20.
        /// </summary>
        private bool isBigSized;

        /*
         * Was data sent in RAW format (i.e. additional protocol overhead stripped off)
         */
        private bool isRaw;
        public PacketHeader(bool isCompressed, bool isEncrypted, bool isBigSized, bool isRaw)
        {
            this.isCompressed = isCompressed;
            this.isEncrypted = isEncrypted;
            this.isBigSized = isBigSized;
            this.isRaw = isRaw;
        }

        public int ExpectedLen
        {
            get
            {
                return expectedLen;
            }
            set
            {
                this.expectedLen = value;
            }
        }

        public bool IsRaw
        {
            get
            {
                return isRaw;
            }
            set
            {
                this.isRaw = value;
            }
        }

        public bool IsCompressed
        {
            get
            {
                return isCompressed;
            }		
        }

        public bool IsEncrypted
        {
            get
            {
                return isEncrypted;
            }	
            set
            {
                this.isEncrypted = value;
            }
        }

        public bool IsBigSized
        {
            get
            {
                return isBigSized;
            }	
            set
            {
                this.isBigSized = value;
            }
        }
        
        /// <summary>
        /// Multi-line dump for logs; it lists the four flags but not ExpectedLen.
        /// </summary>
        public override String ToString()
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append("\n---------------------------------------------\n");
            buffer.Append("Compressed:\t" + isCompressed + "\n");
            buffer.Append("Encrypted :\t" + isEncrypted + "\n");
            buffer.Append("BigSized  :\t" + isBigSized + "\n");
            buffer.Append("Raw       :\t" + isRaw + "\n");
            buffer.Append("---------------------------------------------\n");
            return buffer.ToString();
        }
    }
}
