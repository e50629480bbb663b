/*
 * Encrypts a string with AES under a key stretched from the password by Rfc2898DeriveBytes
 * (PBKDF2, 1000 iterations, the salt below), and decrypts it again. Each Encrypt call draws a
 * fresh random IV and writes that IV, then the ciphertext, as two lowercase hex digits per byte.
 * Decrypt parses the hex, takes the first block as the IV and decrypts the rest. Both directions
 * build their key through CreateAes, so the same password always gives the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BRIVOBEXCoreCLR
{
    /// <summary>
    /// Encrypts short text records (trial record, stored key) with AES under a password. The result
    /// is lowercase hex, so it survives being lowercased by a caller; Decrypt throws a
    /// CryptographicException or FormatException on text it did not make with that password.
    /// </summary>
    public static class BRIVOBEXEncrypt
    {
        private static readonly byte[] m_Salt = Encoding.ASCII.GetBytes("BRIVOBEXEncrypt");

        public static string Encrypt(string text, string password)
        {
            using (Aes aes = CreateAes(password))
            {
                // A new IV on every call makes equal texts encrypt to different strings; Decrypt
                // can still recover the IV because it is written in front of the ciphertext.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }

                // With the default 16-byte block, "abc" gives 32 hex digits of IV plus 32 for its
                // single padded ciphertext block: 64 in all.
                StringBuilder hex = new StringBuilder();
                foreach (byte b in aes.IV)
                {
                    hex.Append(b.ToString("x2"));
                }
                foreach (byte b in cipher)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        public static string Decrypt(string text, string password)
        {
            // Every byte takes two hex digits, so an odd length cannot come from Encrypt;
            // Convert.ToByte below throws FormatException on any pair that is not hex.
            if (text == null || text.Length % 2 != 0)
            {
                throw new FormatException("encrypted text has the wrong length");
            }

            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }

            using (Aes aes = CreateAes(password))
            {
                int iv_length = aes.BlockSize / 8;
                // At least one byte must follow the IV. With 128-bit blocks that means more than
                // 16 bytes, or more than 32 hex digits.
                if (bytes.Length <= iv_length)
                {
                    throw new FormatException("encrypted text is too short");
                }

                byte[] iv = new byte[iv_length];
                Array.Copy(bytes, iv, iv_length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(bytes, iv_length, bytes.Length - iv_length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string password)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, m_Salt, 1000))
            {
                // 32 bytes of key select AES-256.
                aes.Key = key.GetBytes(32);
            }
            return aes;
        }
    }
}
