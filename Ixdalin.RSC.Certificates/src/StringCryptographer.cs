/*
 * Encrypts strings to bytes and back with Rijndael, using a key and IV derived once in the
 * constructor from a fixed seed and the caller's salt. Bytes from Encrypt decrypt only with an
 * instance built from the same salt, because the salt is the only input that varies.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ixdalin.RSC.Certificates
{
    public interface IStringCryptographer
    {
        byte[] Encrypt(string text);
        string Decrypt(byte[] encryptedBytes);
    }

    public class StringCryptographer : IStringCryptographer
    {
        internal const string KeySeed = "KEY_SEED_PLACEHOLDER";
        private readonly RijndaelManaged _algorithm;

        public StringCryptographer(string salt)
        {
            if(salt == null)
                throw new ArgumentNullException("salt");

            var saltBytes = Encoding.ASCII.GetBytes(salt);
            // The key and IV are read in sequence from this one derivation, so the IV is the bytes
            // that follow the key, and reordering the two calls changes both.
            var rfc = new Rfc2898DeriveBytes(KeySeed, saltBytes);

            _algorithm = new RijndaelManaged();
            // With RijndaelManaged defaults of a 256-bit key and a 128-bit block, this takes 32
            // bytes and then 16.
            _algorithm.Key = rfc.GetBytes(_algorithm.KeySize / 8);
            _algorithm.IV = rfc.GetBytes(_algorithm.BlockSize / 8);
        }

        public byte[] Encrypt(string text)
        {
            // An empty string is rejected as well, with the same exception as null.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException("text");

            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, _algorithm.CreateEncryptor(), CryptoStreamMode.Write))    
                using (var sw = new StreamWriter(cs))
                {
                    sw.Write(text);
                }
                // The buffer is read only after the writer and crypto stream are disposed, because
                // disposal flushes the final padded block.
                return ms.ToArray();
            }
        }

        public string Decrypt(byte[] encryptedBytes)
        {
            // Unlike Encrypt, Decrypt returns an empty string for null input instead of throwing.
            if (encryptedBytes == null)
                return string.Empty;

            using (var ms = new MemoryStream(encryptedBytes))
            {
                using (var cs = new CryptoStream(ms, _algorithm.CreateDecryptor(), CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
