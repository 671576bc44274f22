/*
 * Immutable incoming message built by the protocol codec. It holds the controller id, request id,
 * transport, raw flag and content. The content is a byte array for raw packets and a decoded
 * object otherwise.
 */
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.BitSwarm.IO
{
    internal class Response : IResponse
    {
        private readonly int cid;
        private readonly int id;
        private readonly object content;
        private readonly TransportType txType;
        private readonly bool isRaw;

        internal Response(int cid, short id, object content, TransportType txType, bool isRaw)
        {
            this.cid = cid;
            this.id = id;
            this.content = content;
            this.txType = txType;
            this.isRaw = isRaw;
        }

        public int ControllerId => cid;


        public short Id => (short)id;


        public ISFSObject Content => (ISFSObject)content;


        /// <summary>
        /// Use only when IsRaw is true. For a standard response the content is a decoded object and
        /// this cast throws, as Content does for raw responses.
        /// </summary>
        public byte[] RawContent
        {
            get { return (byte[])content; }
        }


        public TransportType TransportType => txType;


        public bool IsRaw => isRaw;


        public bool IsTcp => txType == TransportType.TCP;


        public bool IsUdp => !IsTcp;

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", id, cid, txType);
        }
    }
}
