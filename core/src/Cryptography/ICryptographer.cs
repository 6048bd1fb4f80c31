namespace Ixdalin.Cryptography.Interfaces
{
    /// <summary>
    /// Encrypts and decrypts text with a key given per call.
    /// </summary>
    public interface ICryptographer
    {
        byte[] EncryptToBytes(string text, string key);

        string DecryptFromBytes(byte[] encryptedBytes, string key);
    }
}
