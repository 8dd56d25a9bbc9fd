using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Encrypts text (AES with a fixed application key, so that any machine can read it back) and
    /// writes the result as Base64 text, fit to be kept in documents and settings.
    /// </summary>
    public static class Base64Encryptor
    {
        private static readonly byte[] _salt = Encoding.UTF8.GetBytes("Seagull.Framework.Base64Encryptor");

        public static string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            using (MemoryStream stream = new MemoryStream())
            {
                using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static string Decrypt(string encryptedText)
        {
            using (Aes aes = CreateAes())
            {
                byte[] bytes = Convert.FromBase64String(encryptedText);
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes("Seagull", _salt, 1000))
            {
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
            }
            return aes;
        }
    }
}
