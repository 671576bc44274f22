namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// Packet encryption / full IO package
    /// </summary>
    interface IPacketEncrypter
    {
        /// <summary>
        /// data encryption formula
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] Encrypt(byte[] data);

        /// <summary>
        /// data uncoding through encryption
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] Decrypt(byte[] data);
    }
}
