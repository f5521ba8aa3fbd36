/*
 * Encrypts and decrypts strings or bytes with AES, using a key derived from a passphrase by
 * Rfc2898DeriveBytes over a fixed salt. String overloads convert UTF-8 text to bytes and Base64 on
 * the way out, and reverse that on the way in. The same key bytes serve as key and IV in both
 * directions, so decryption needs the key that encrypted.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvsaVia.Core
{
    public class CryptoHelper
    {
        public static string Encrypt(byte[] key, string dataToEncrypt)
        {
            var data = UTF8Encoding.UTF8.GetBytes(dataToEncrypt);

            return Convert.ToBase64String(Encrypt(key, data));
        }

        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            var aesm = new AesManaged { Key = key, IV = key};
            using (var ms = new MemoryStream())
            using (var cs = new CryptoStream(ms, aesm.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(data, 0, data.Length);
                // Writes the final padded block; without it the last partial block would be
                // missing from ms.
                cs.FlushFinalBlock();
                cs.Close();
                return ms.ToArray();
            }
        }

        public static byte[] GetHashKey(string hashKey)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            // This can be whatever string you want as long as it doesn't change.
            var entropy = "salt passphrase Garlatro Rocks!";
            byte[] b = encoder.GetBytes(entropy);
            var keyDerivation = new Rfc2898DeriveBytes(hashKey, b);
            // 128 / 8 = 16 bytes, the AES-128 key size, which also suits the 16-byte IV set from
            // the same array.
            return keyDerivation.GetBytes(128 / 8);
        }

        internal static string Decrypt(byte[] key, string encryptedString)
        {
            byte[] encryptedData = Convert.FromBase64String(encryptedString);
            var decryptedData = Decrypt(key, encryptedData);
            return UTF8Encoding.UTF8.GetString(decryptedData, 0, decryptedData.Length);
        }

        internal static byte[] Decrypt(byte[] key, byte[] encryptedData)
        {
            var aesm = new AesManaged { Key = key, IV = key };
            using (var ms = new MemoryStream())
            using (var cs = new CryptoStream(ms, aesm.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cs.Write(encryptedData, 0, encryptedData.Length);
                // Closing the CryptoStream completes decryption and removes padding;
                // MemoryStream.ToArray still works after the stream is closed.
                cs.Flush();
                cs.Close();
                return ms.ToArray();
            }
        }
    }
}
