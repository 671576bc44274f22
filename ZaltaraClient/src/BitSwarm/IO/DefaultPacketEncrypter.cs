using System;
using System.IO;
using System.Security.Cryptography;

namespace Zaltara.Client.BitSwarm.IO
{
    /// <summary>
    /// AES with the key and IV held by the current connection. Both directions use the same key and
    /// IV, so encrypting the same plaintext twice gives the same ciphertext.
    /// </summary>
    internal sealed class DefaultPacketEncrypter : IPacketEncrypter
    {
        private readonly BitSwarmClient bitSwarm;

        public DefaultPacketEncrypter(BitSwarmClient bitSwarmClient)
        {
            bitSwarm = bitSwarmClient;
        }

        public byte[] Encrypt(byte[] data)
        {
            // Read again on every call, so a key replaced on the client takes effect for the next
            // packet.
            CryptoKey key = bitSwarm.CryptoKey;

            if (key != null)
            {
                // Create Aes using the connection's key and initialization vector (IV).   
                // Same key must be used in encryption and decryption
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key.SecretKey;
                    aes.IV = key.InitVector;
                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    // Encrypt the data
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(data, 0, data.Length);
                            // Writes the final padded block. Without this call the output would be
                            // missing its last block.
                            csEncrypt.FlushFinalBlock();
                        }

                        // Return the encrypted data
                        return msEncrypt.ToArray();
                    }
                }
            }

            // If we get here then encryption wasn't possible
            throw new InvalidOperationException("The current connection does not support encryption");
        }

        public byte[] Decrypt(byte[] data)
        {
            CryptoKey key = bitSwarm.CryptoKey;

            if (key != null)
            {
                // Create Aes using the connection's key and initialization vector (IV).   
                // Same key must be used in encryption and decryption
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key.SecretKey;
                    aes.IV = key.InitVector;
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    // Decrypt the data
                    using (MemoryStream msDecrypt = new MemoryStream())
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(data, 0, data.Length);
                            // Checks and strips the padding. A wrong key or truncated data throws
                            // a CryptographicException here.
                            csDecrypt.FlushFinalBlock();
                        }

                        // Return the decrypted data
                        return msDecrypt.ToArray();
                    }
                }
            }

            // If we get here then encryption wasn't possible
            throw new InvalidOperationException("The current connection does not support encryption");
        }
    }
}
