/*
 * Base for transport-specific read handlers: it holds the shared SFSIOHandler, exposes its codec
 * and the hex-dump size limit.
 */
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.IO
{
	
	internal abstract class SpecializedIOHandler
	{
		protected readonly ILogger 		log;
		protected readonly SFSIOHandler 	ioHandler;

		public SpecializedIOHandler(SFSIOHandler ioHandler)
		{
			
			this.ioHandler = ioHandler;
			// GetType yields the concrete subclass, so log output carries its name.
			log = ServiceProvider.GetLogger(this.GetType());
		}
		
		public IProtocolCodec Codec
		{
			get
			{
				return ioHandler.Codec;
			}
			
		}
		
		protected readonly int hexDumpMaxSize = SFSIOHandler.MAX_PACKET_DEBUG_LEN;

	}
}
