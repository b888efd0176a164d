// Stand-in for NSspi (Windows SSPI wrapper, not served): a security context that signs,
// verifies, encrypts and decrypts with the session key both sides agreed in their handshake.
// Signed message: [4-byte message length][message][HMAC-SHA256 signature].
// Encrypted message: [12-byte nonce][16-byte tag][AES-GCM cipher text].
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;
using NSspi.Credentials;

namespace NSspi.Contexts
{
    public class Context
    {
        private const int SignatureLength = 32;
        private const int NonceLength = 12;
        private const int TagLength = 16;

        private readonly byte[] _signingKey;
        private readonly byte[] _encryptionKey;

        /// <summary>
        /// Unlike NSspi, whose contexts come from a Windows SSPI handshake and sign and seal
        /// through SSPI calls, this stub takes the session key as given and keys HMAC-SHA256 and
        /// AES-GCM from it, so its signed and encrypted bytes only match another instance of this
        /// stub built with the same session key.
        /// </summary>
        public Context(Credential credential, byte[] sessionKey)
        {
            Credential = credential;
            // Separate keys for signing and sealing, both derived from the session key.
            _signingKey = HKDF.DeriveKey(HashAlgorithmName.SHA256, sessionKey, 32, null, "sign"u8.ToArray());
            _encryptionKey = HKDF.DeriveKey(HashAlgorithmName.SHA256, sessionKey, 32, null, "seal"u8.ToArray());
        }

        public Credential Credential { get; }

        public byte[] MakeSignature(byte[] message)
        {
            var result = new byte[4 + message.Length + SignatureLength];
            BinaryPrimitives.WriteInt32BigEndian(result, message.Length);
            message.CopyTo(result, 4);
            HMACSHA256.HashData(_signingKey, message).CopyTo(result, 4 + message.Length);
            return result;
        }

        public bool VerifySignature(byte[] signedMessage, out byte[] origMessage)
        {
            origMessage = null;
            if (signedMessage.Length < 4 + SignatureLength)
            {
                return false;
            }

            var length = BinaryPrimitives.ReadInt32BigEndian(signedMessage);
            if (length < 0 || length != signedMessage.Length - 4 - SignatureLength)
            {
                return false;
            }

            origMessage = signedMessage.AsSpan(4, length).ToArray();
            var expected = HMACSHA256.HashData(_signingKey, origMessage);
            return CryptographicOperations.FixedTimeEquals(expected, signedMessage.AsSpan(4 + length));
        }

        public byte[] Encrypt(byte[] input)
        {
            var result = new byte[NonceLength + TagLength + input.Length];
            var nonce = result.AsSpan(0, NonceLength);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(_encryptionKey, TagLength))
            {
                aes.Encrypt(nonce, input, result.AsSpan(NonceLength + TagLength), result.AsSpan(NonceLength, TagLength));
            }
            return result;
        }

        public byte[] Decrypt(byte[] input)
        {
            if (input.Length < NonceLength + TagLength)
            {
                throw new SspiException("Message too short to decrypt.", null);
            }

            var result = new byte[input.Length - NonceLength - TagLength];
            try
            {
                using (var aes = new AesGcm(_encryptionKey, TagLength))
                {
                    aes.Decrypt(input.AsSpan(0, NonceLength), input.AsSpan(NonceLength + TagLength), input.AsSpan(NonceLength, TagLength), result);
                }
            }
            catch (CryptographicException ex)
            {
                throw new SspiException("Message failed to decrypt.", ex);
            }
            return result;
        }
    }
}
