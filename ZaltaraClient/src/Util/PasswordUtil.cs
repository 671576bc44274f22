using System.Text;
using System.Security.Cryptography;


namespace Zaltara.Client.Util{
    /// <summary>
    /// Provides utility methods for password hashing operations.
    /// </summary>
    /// <remarks>
    /// This class offers SHA-256 hashing of passwords with hexadecimal encoding of the result.
    /// </remarks>
    public static class PasswordUtil{
        private static readonly byte[] HEX_ARRAY = Encoding.ASCII.GetBytes("0123456789ABCDEF");
    
		/// <summary>
		/// Hashes given <code>pass</code> using SHA256 algorithm
		/// </summary>
        public static string SHA256Password(string pass){
            StringBuilder sBuilder = new StringBuilder();

            // Computed hash
            byte[] hash = SHA256.HashData(Encoding.Default.GetBytes(pass));

            // SHA-256 gives 32 bytes, so the result is always 64 uppercase hex characters.
            for (int i = 0; i < hash.Length; i++){
            	// "X2" pads each byte to two digits, so 0x0A becomes "0A", not "A".
            	sBuilder.Append(hash[i].ToString("X2"));
            }

            return sBuilder.ToString();
        }
    }
}
