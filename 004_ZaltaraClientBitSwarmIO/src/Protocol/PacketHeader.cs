/*
 * Holds the four flags of a packet's header byte, as packed and unpacked by ProtocolUtils, plus an
 * expected body length. Only the compression flag is fixed at construction; the other flags and
 * ExpectedLen can be changed afterwards.
 */
using System.Linq;
using System.Text;


namespace Zaltara.Client.BitSwarm.IO.Protocol
{
	internal class PacketHeader
	{
		private readonly bool isCompressed;
		private bool isEncrypted;
		private bool isBigSized;
		private bool isRaw;
		/// <summary>
		/// Stays -1 until a caller assigns ExpectedLen.
		/// </summary>
		private int expectedLen = -1;

		public PacketHeader(bool isCompressed, bool isEncrypted, bool isBigSized, bool isRaw)
		{
			this.isCompressed = isCompressed;
			this.isEncrypted = isEncrypted;
			this.isBigSized = isBigSized;
			this.isRaw = isRaw;
		}

		public int ExpectedLen
		{
			get { return expectedLen; }
			set { expectedLen = value; }
		}

		public bool IsRaw
		{
			get { return isRaw; }
			set { isRaw = value; }
		}

		public bool IsCompressed
		{
			get { return isCompressed; }
		}

		public bool IsEncrypted
		{
			get { return isEncrypted; }
			set { isEncrypted = value; }
		}

		public bool IsBigSized
		{
			get { return isBigSized; }
			set { isBigSized = value; }
		}

		/// <summary>
		/// Used for debug purposes
		/// </summary>
		public override string ToString()
		{
			// Prints one flag per line between dashed rules. ExpectedLen is not included.
			StringBuilder buff = new StringBuilder();
			buff.Append("\n---------------------------------------------\n");
			buff.Append("Compressed:\t" + isCompressed + "\n");
			buff.Append("Encrypted :\t" + isEncrypted + "\n");
			buff.Append("BigSized  :\t" + isBigSized + "\n");
			buff.Append("Raw       :\t" + isRaw + "\n");
			buff.Append("---------------------------------------------\n");

			return buff.ToString();
		}
	}
}
