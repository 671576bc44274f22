/*
 * Mutable outgoing message holding a controller id, a request id, content and flags, with defaults
 * of TCP, not raw and not encrypted. For non-raw requests, the codec replaces Content with its
 * binary form before the I/O handler sends it.
 */
namespace Zaltara.Client.BitSwarm.IO
{
    internal class Request : IRequest
    {
        private byte cid;
        private short id;
        private object content;
        private bool isEncrypted = false;
        private bool isRaw = false;
        private TransportType txType = TransportType.TCP;

        public Request(byte cid, short id)
        {
            this.id = id;
            this.cid = cid;
        }

        /// <summary>
        /// The casts keep only the low 8 and 16 bits, so cid 300 becomes 44 and id 70000 becomes
        /// 4464.
        /// </summary>
        public Request(int cid, int id)
        {
            this.cid = (byte)cid;
            this.id = (short)id;
        }

        public short Id { get => id; set => id = value; }

        public object Content { get => content; set => content = value; }

        public byte ControllerId { get => cid; set => cid = value; }

        public bool IsEncrypted { get => isEncrypted; set => isEncrypted = value; }

        public TransportType Transport { get => txType; set => txType = value; }

        public bool IsTcp => txType == TransportType.TCP;

        /// <summary>
        /// Every transport other than TCP counts as UDP.
        /// </summary>
        public bool IsUdp => !IsTcp;


        public bool IsRaw { get => isRaw; set => isRaw = value; }

		public override string ToString()
		{
			return string.Format("(Ctrl: {0}, Req: {1}, Tx: {2}, Raw: {3})", cid, id, txType, isRaw);
		}
	}
}
