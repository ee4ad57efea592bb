/*
 * EncryptString and DecryptString share CreateAes, so both derive the same AES-256 key from the
 * configured password and the fixed Salt. That determinism lets a token made in one call be read
 * in another. Each encryption picks a fresh IV, so the same text gives a different token every
 * time.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jalredex.TicketingSystem.API.Helper
{
    /// <summary>
    /// AES encryption of short strings with the key from appSettings "EncryptionKey". The output is
    /// URL-safe base64 of a random IV followed by the cipher text.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Jalredex.TicketingSystem");

        public static string EncryptString(string plainText)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV goes first so DecryptString can read back the first BlockSize/8 (16)
                    // bytes as the IV.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    // Leaving the CryptoStream using block flushes the final padded block, so
                    // ToArray is read only after that. MemoryStream.ToArray still works once the
                    // stream is closed. For example, "abc" becomes 16 IV bytes plus 16 cipher
                    // bytes, which encode to 44 base64 characters, trimmed to 43.
                    return Convert.ToBase64String(output.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
            }
        }

        public static string DecryptString(string cipherText)
        {
            var text = cipherText.Replace('-', '+').Replace('_', '/');
            // Restores the padding trimmed on encryption. A 43-character token has 43 % 4 = 3, so
            // (4 - 3) % 4 = 1 '=' is added. A length divisible by 4 gets none.
            var data = Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
            using (var aes = CreateAes())
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            // PBKDF2 runs 1000 rounds and yields 32 bytes for AES-256. A missing EncryptionKey
            // setting gives null, and the derivation throws.
            using (var key = new Rfc2898DeriveBytes(ConfigurationManager.AppSettings["EncryptionKey"], Salt, 1000))
                aes.Key = key.GetBytes(32);
            return aes;
        }
    }
}
