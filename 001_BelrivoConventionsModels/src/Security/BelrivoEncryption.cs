/*
 * Turns an object into JSON, encrypts it with AES under one fixed key and packs the IV and
 * ciphertext into Base64 text. DecryptObject undoes those steps in reverse order and deserializes
 * the JSON to the type the caller names.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Belrivo.Conventions.Security
{
    /// <summary>
    /// Objects are stored as JSON encrypted with AES under this class's key, as Base64 text with the
    /// random IV in front. Text that was not made here throws on decryption.
    /// </summary>
    public static class BelrivoEncryption
    {
        /// <summary>
        /// The SHA-256 digest is 32 bytes, so AES runs with a 256-bit key, and that key is the same
        /// in every process that loads this class.
        /// </summary>
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(typeof(BelrivoEncryption).FullName));

        public static string EncryptObject(object obj)
        {
            // Aes.Create makes a fresh random IV on each call, so the same object encrypts to
            // different text every time.
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, aes.IV))
            {
                var plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
                var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                // The IV comes first, then the ciphertext. With the default CBC mode and PKCS7
                // padding, 20 bytes of JSON give 32 cipher bytes, 48 bytes in all, which is 64
                // Base64 characters.
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static T DecryptObject<T>(string text)
        {
            var data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                var iv = new byte[aes.BlockSize / 8];
                // Data of 16 bytes or fewer has no ciphertext after the IV. Text that is not valid
                // Base64 fails earlier, in FromBase64String, with a FormatException.
                if (data.Length <= iv.Length) throw new CryptographicException("The text is not an encrypted object");
                Array.Copy(data, iv, iv.Length);
                using (var decryptor = aes.CreateDecryptor(Key, iv))
                {
                    // Ciphertext made under another key, or altered, fails here with a padding
                    // error. If the padding happens to check out, it fails instead when the JSON
                    // is deserialized.
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(plain));
                }
            }
        }
    }
}
