using System;
using System.Security.Cryptography;
using System.Text;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Cryptographically strong random bytes.
    /// </summary>
    public sealed class LantavoStrongRandomNumberProvider : IDisposable
    {
        private RandomNumberGenerator _generator = RandomNumberGenerator.Create();

        public void GetBytes(byte[] data)
        {
            if (_generator == null) throw new ObjectDisposedException(nameof(LantavoStrongRandomNumberProvider));
            _generator.GetBytes(data);
        }

        public void Dispose()
        {
            _generator?.Dispose();
            _generator = null;
        }
    }
}

namespace De.Lantavo.Common.Crypto
{
    /// <summary>
    /// Encrypts secrets (passwords, keys) for the server against the server's public master key.
    /// </summary>
    public interface ILantavoMasterSecretEncryptionProvider
    {
        string PublicServerMasterKey { get; }
        void UpdatePublicServerMasterKey(string key);
        (string cipher, string publicKey, byte[] salt, byte[] iv) Encrypt(string plaintext);
        (string cipher, string publicKey, byte[] salt, byte[] iv) EncryptWithSessionSalt(string plaintext);
        (string cipher, string publicKey, byte[] salt, byte[] iv) Encrypt(string plaintext, byte[] salt);
    }

    /// <summary>
    /// Holder of a master key pair: hands out the public key and decrypts what was encrypted
    /// against it.
    /// </summary>
    public interface ILantavoSimpleMasterSecretDecryptionProvider
    {
        string PublicServerMasterKey { get; }
        string Decrypt(string cipher, string publicKey, byte[] salt, byte[] nonce);
    }

    /// <summary>
    /// Elliptic-curve Diffie-Hellman (P-256) with AES-GCM. The encrypting side makes a one-time
    /// key pair, derives the AES key from its private key, the receiver's public key and the
    /// salt (SHA-256), and sends its own public key along ("gDh"). Keys travel as Base64 of the
    /// SubjectPublicKeyInfo; the cipher text is Base64 of cipher bytes followed by the 16-byte tag.
    /// </summary>
    public static class LantavoCryptoHelper
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static (string cipher, string gDh, byte[] nonce) EncryptStringToBase64DHAesWithNonce(LantavoStrongRandomNumberProvider randomNumberProvider, string plaintext, string publicKey, byte[] salt)
        {
            if (plaintext == null) throw new ArgumentNullException(nameof(plaintext));
            if (string.IsNullOrEmpty(publicKey)) throw new ArgumentNullException(nameof(publicKey));
            if (salt == null) throw new ArgumentNullException(nameof(salt));

            using (ECDiffieHellman own = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256))
            using (ECDiffieHellman other = ImportPublicKey(publicKey))
            {
                byte[] key = own.DeriveKeyFromHash(other.PublicKey, HashAlgorithmName.SHA256, salt, null);
                byte[] nonce = new byte[NonceSize];
                if (randomNumberProvider != null) randomNumberProvider.GetBytes(nonce);
                else RandomNumberGenerator.Fill(nonce);

                byte[] plain = Encoding.UTF8.GetBytes(plaintext);
                byte[] cipher = new byte[plain.Length + TagSize];
                using (AesGcm aes = new AesGcm(key, TagSize))
                {
                    aes.Encrypt(nonce, plain, cipher.AsSpan(0, plain.Length), cipher.AsSpan(plain.Length, TagSize));
                }
                return (Convert.ToBase64String(cipher), Convert.ToBase64String(own.PublicKey.ExportSubjectPublicKeyInfo()), nonce);
            }
        }

        /// <summary>
        /// Throws CryptographicException if key, salt or nonce do not match or the text was
        /// changed.
        /// </summary>
        public static string DecryptStringFromBase64DHAesWithNonce(ECDiffieHellman privateKey, string cipher, string gDh, byte[] salt, byte[] nonce)
        {
            if (privateKey == null) throw new ArgumentNullException(nameof(privateKey));
            if (cipher == null) throw new ArgumentNullException(nameof(cipher));
            if (salt == null) throw new ArgumentNullException(nameof(salt));
            if (nonce == null) throw new ArgumentNullException(nameof(nonce));

            using (ECDiffieHellman other = ImportPublicKey(gDh))
            {
                byte[] key = privateKey.DeriveKeyFromHash(other.PublicKey, HashAlgorithmName.SHA256, salt, null);
                byte[] data = Convert.FromBase64String(cipher);
                if (data.Length < TagSize) throw new CryptographicException("Cipher text too short.");
                byte[] plain = new byte[data.Length - TagSize];
                using (AesGcm aes = new AesGcm(key, TagSize))
                {
                    aes.Decrypt(nonce, data.AsSpan(0, plain.Length), data.AsSpan(plain.Length, TagSize), plain);
                }
                return Encoding.UTF8.GetString(plain);
            }
        }

        public static string ExportPublicKey(ECDiffieHellman keyPair)
        {
            return Convert.ToBase64String(keyPair.PublicKey.ExportSubjectPublicKeyInfo());
        }

        private static ECDiffieHellman ImportPublicKey(string publicKey)
        {
            ECDiffieHellman key = ECDiffieHellman.Create();
            key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            return key;
        }
    }

    /// <summary>
    /// A master key pair made on creation (the server keeps one; the client makes one to receive
    /// card keys): the public half is handed out, Decrypt opens what was encrypted against it.
    /// </summary>
    public sealed class LantavoSimpleMasterSecretServerProvider : ILantavoSimpleMasterSecretDecryptionProvider, IDisposable
    {
        private readonly ECDiffieHellman _keyPair = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);

        public LantavoSimpleMasterSecretServerProvider()
        {
            PublicServerMasterKey = LantavoCryptoHelper.ExportPublicKey(_keyPair);
        }

        public string PublicServerMasterKey { get; }

        public string Decrypt(string cipher, string publicKey, byte[] salt, byte[] nonce)
        {
            return LantavoCryptoHelper.DecryptStringFromBase64DHAesWithNonce(_keyPair, cipher, publicKey, salt, nonce);
        }

        public void Dispose()
        {
            _keyPair.Dispose();
        }
    }
}
