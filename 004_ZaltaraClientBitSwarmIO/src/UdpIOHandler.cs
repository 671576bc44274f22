using System;

using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.IO
{
	internal class UdpIOHandler: SpecializedIOHandler
	{
		private readonly System.Diagnostics.Stopwatch stopWatch;
	    
		public UdpIOHandler(SFSIOHandler ioHandler) : base(ioHandler)
		{
			stopWatch = new System.Diagnostics.Stopwatch();
		}
		
		//------------------------------------
		//Public methods
		//------------------------------------
		
		
		public void HandleRead(byte[] byteData, TransportType txType)
		{
			// The first byte is always the header; everything after it is the payload, copied into
			// its own array so later steps see no header.
			ByteBuffer tmpDataBuffer = ByteBuffer.Wrap(byteData);
			
			// Read header byte from packet
			byte headerByte = tmpDataBuffer.Get();
			
			Protocol.PacketHeader header = Protocol.ProtocolUtils.DecodePacketHeader(headerByte);
			
			// Allocate array for SOLLAVOObjects data
			byteData = new byte[tmpDataBuffer.Remaining()];
			tmpDataBuffer.Get(byteData);
			// Rewrapping starts the buffer at position zero over the payload only, which Decrypt
			// and Uncompress rely on via Array().
			tmpDataBuffer = ByteBuffer.Wrap(byteData);
			
			// Log Hex dump for debugging
		    NetDebugLevel netDebugLevel = ioHandler.BitSwarm.NetDebugLevel;
			if (netDebugLevel == NetDebugLevel.PACKET || netDebugLevel == NetDebugLevel.PROTOCOL)
			{
				if (byteData.Length > hexDumpMaxSize)
					log.Info("Incoming, {0}, Size: {1}, Dump omitted", txType, byteData.Length);
				else
					log.Info("Incoming, {0}, {1}", txType, ByteUtils.HexDump(byteData));
			}
			
			// Handle Encrypted packet
			if (header.IsEncrypted)
			{
				// Decryption runs before decompression, so the sender must compress first and
				// encrypt second.
				byte[] decryptedArray = ioHandler.PacketEncrypter.Decrypt(tmpDataBuffer.Array());
				tmpDataBuffer = ByteBuffer.Wrap(decryptedArray);
			}
			
			// Handle Compressed packet
			if (header.IsCompressed)
			{
				byte[] compressedData = tmpDataBuffer.Array();
					
				// Debug time needed to inflate the packet
				stopWatch.Restart();

				// Capacity of the still-compressed buffer is the compressed size; for 200
				// compressed and 1000 inflated bytes the logged ratio is 80%.
				byte[] uncompressedData = ioHandler.PacketCompressor.Uncompress(compressedData);
					
				stopWatch.Stop();
					
				// Log stats for debugging once the packet is uncompressed
				if (log.IsDebugEnabled)
					log.Debug("Original: {0}, Deflated: {1}, Comp. Ratio: {2}%, Time: {3}ms.", tmpDataBuffer.Capacity(), uncompressedData.Length, 100 - (int)((tmpDataBuffer.Capacity() * 100)/uncompressedData.Length), stopWatch.Elapsed.TotalMilliseconds);

				tmpDataBuffer = ByteBuffer.Wrap(uncompressedData);
			}
			
			// Pass the buffer back to the protocol manager for response handling/dispatching
			Codec.OnPacketRead(tmpDataBuffer, txType, header.IsRaw);
		 }
	}
}
