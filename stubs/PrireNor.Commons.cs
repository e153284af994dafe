// Stand-in for the missing product library PrireNor.Commons: common helpers (the product's string
// encryption: AES-256 with a random IV, the key derived from the "EncryptionKey" appSetting).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Prirenor.Settings;

namespace PrireNor.Commons
{
    public static partial class Encryption
    {
        private static byte[] Key()
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(CSettingsFactory.GetValue("EncryptionKey", "PrireNor.Stubs.EncryptionKey")));
            }
        }

        /// <summary>base64(IV + AES-CBC(UTF-8 text)); null stays null.</summary>
        public static string EncryptString(string text)
        {
            if (text == null) return null;
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>The text EncryptString encrypted; throws FormatException or CryptographicException on other input.</summary>
        public static string DecryptString(string encrypted)
        {
            if (encrypted == null) return null;
            var data = Convert.FromBase64String(encrypted);
            using (var aes = Aes.Create())
            {
                if (data.Length < aes.BlockSize / 8) throw new CryptographicException("The value is not an encrypted string.");
                aes.Key = Key();
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}

namespace PrireNor.Commons
{
    using System.Collections.Generic;

    public static partial class DictionaryExtensions
    {
        /// <summary>Adds (or replaces) every entry of the source.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            foreach (var pair in source)
            {
                target[pair.Key] = pair.Value;
            }
        }
    }
}
