using System;
using System.Security.Cryptography;
using System.Text;

namespace Eltador
{
    /// <summary>
    /// Keeps a secret (the proxy password) out of plain sight in a settings file. Low security: the key is
    /// fixed, so anyone with this code can read the value back.
    /// </summary>
    public static class LowSecurityStringEncryptor
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes(typeof(LowSecurityStringEncryptor).FullName));

        /// <summary>
        /// Returns Base64 of a random IV followed by the AES-CBC cipher text of the UTF-8 text.
        /// </summary>
        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);

            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Reverses <see cref="Encrypt"/>; throws on text that it did not produce.
        /// </summary>
        public static string Decrypt(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using var aes = Aes.Create();
            aes.Key = Key;
            byte[] iv = data.AsSpan(0, aes.BlockSize / 8).ToArray();
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(iv.Length), iv));
        }
    }
}
