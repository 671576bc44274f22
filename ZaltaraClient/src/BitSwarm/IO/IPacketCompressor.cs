namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// Packet (de)compression of IO controller
    /// </summary>
    interface IPacketCompressor
    {
        /// <summary>
        /// Compress a byte array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] Compress(byte[] data);

        /// <summary>
        /// Decompression method of IO
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] Uncompress(byte[] data);
    }
}
