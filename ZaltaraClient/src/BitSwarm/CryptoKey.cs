/*
 * Splits the combined key bytes into a 16-byte secret key (bytes 0–15) and a 16-byte IV (bytes
 * 16–31). Input shorter than 32 bytes makes Array.Copy throw, and any bytes past 32 are ignored.
 */
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm;

internal class CryptoKey
{
    private static readonly int SIZE = 16;

    public CryptoKey(byte[] combinedBytes)
    {
        secretKey = new byte[SIZE];
        initVector = new byte[SIZE];

        Array.Copy(combinedBytes, 0, secretKey, 0, SIZE); // first 16 bytes = secret key
        Array.Copy(combinedBytes, SIZE, initVector, 0, SIZE); // next block of 16 bytes = IV
    }

    public byte[] SecretKey => secretKey;

    public byte[] InitVector => initVector;

    public override string ToString()
    {
        return
            $"CryptoKey: {ByteUtils.HexDump(secretKey)}" +
            $"\nIV: {ByteUtils.HexDump(initVector)}";
    }

    private readonly byte[] secretKey;
    private readonly byte[] initVector;
}
