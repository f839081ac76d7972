using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelraNex.Data
{
    /// <summary>
    /// The service protocol's encryption: AES with the key below and a fresh IV written before each
    /// message, UTF-8 text in and Base64 out. The service decrypts and answers with the same class.
    /// </summary>
    static class Encryption
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("SelraNex-FPService-Anahtar-2024!");

        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, aes.IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }

        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, data.Take(16).ToArray()))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
