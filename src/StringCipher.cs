using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Libs
{
    /// <summary>
    /// Password-based AES encryption: a key derived with Rfc2898DeriveBytes from the pass phrase
    /// and a random salt; salt, IV and ciphertext are returned together in Base64.
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);

            using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            using (Aes aes = Aes.Create())
            {
                aes.Key = password.GetBytes(32);
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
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
