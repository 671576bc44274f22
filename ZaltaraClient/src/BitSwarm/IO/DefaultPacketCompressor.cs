using System.IO;
using System.IO.Compression;

namespace Zaltara.Client.BitSwarm.IO
{
    internal sealed class DefaultPacketCompressor : IPacketCompressor
    {
        public byte[] Compress(byte[] data)
        {
            // The ZLib stream has to be disposed before ToArray so that its final block and
            // checksum are flushed into result.
            MemoryStream result = new MemoryStream();

            // Create a ZLIB compressor
            using (ZLibStream zlibStream = new ZLibStream(result, CompressionLevel.SmallestSize))
            {
                zlibStream.Write(data, 0, data.Length);
            }

            return result.ToArray();
        }


        public byte[] Uncompress(byte[] zipData)
        {
            // Create a MemoryStream from the input byte array
            MemoryStream inputStream = new MemoryStream(zipData);

            // Create a MemoryStream for the decompressed data
            MemoryStream outputStream = new MemoryStream();

            // Create a ZLibStream for inflating the data
            using (ZLibStream zlibStream = new ZLibStream(inputStream, CompressionMode.Decompress))
            {
                // Read decompressed data into the output stream
                zlibStream.CopyTo(outputStream);
            }

            // Return the decompressed data as a byte array
            return outputStream.ToArray();
        }

    }
}
