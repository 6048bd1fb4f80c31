using Ixdalin.Cryptography.Interfaces;

namespace Ixdalin.RSC.Certificates
{
    /// <summary>
    /// The product's ICryptographer: the key is the salt of a StringCryptographer.
    /// </summary>
    public class Cryptographer : ICryptographer
    {
        public byte[] EncryptToBytes(string text, string key)
        {
            return new StringCryptographer(key).Encrypt(text);
        }

        public string DecryptFromBytes(byte[] encryptedBytes, string key)
        {
            return new StringCryptographer(key).Decrypt(encryptedBytes);
        }
    }
}
