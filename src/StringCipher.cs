using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Libs
{
    /// <summary>
    /// Password-based AES encryption: key and IV are both derived with Rfc2898DeriveBytes from the
    /// pass phrase and a fixed salt, so the same text and pass phrase always give the same
    /// ciphertext, returned in Base64.
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, new byte[SaltSize], DerivationIterations))
            using (Aes aes = Aes.Create())
            {
                aes.Key = password.GetBytes(32);
                aes.IV = password.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(plainBytes, 0, plainBytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
    }
}
