// Stand-in for Encryption.Standard.BusinessServices' AESEncryption: real AES from
// System.Security.Cryptography, with only the members the project calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Standard.BusinessServices
{
    /// <summary>
    /// AES encryption of text with a key given as text.
    /// </summary>
    public static class AESEncryption
    {
        /// <summary>
        /// Encrypts the text with a 256-bit key derived (SHA-256) from the key text; the result is the
        /// base64 of the random IV followed by the cipher text.
        /// </summary>
        public static string EncryptString(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Decrypts what EncryptString gave for the same key text.
        /// </summary>
        public static string DecryptString(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(aes.IV.Length), data.AsSpan(0, aes.IV.Length)));
            }
        }
    }
}
