/*
 * Converts SOLLAVO objects and arrays to binary and back; objects decode from either a byte array
 * or a ByteBuffer.
 */
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Util;

namespace Zaltara.Client.Serialization
{
    interface ISFSDataSerializer
    {
        byte[] Object2Binary(ISFSObject obj);

        byte[] Array2Binary(ISFSArray array);

        ISFSArray Binary2Array(byte[] data);

        ISFSObject Binary2Object(ByteBuffer data);

        ISFSObject Binary2Object(byte[] data);
    }
}
