/*
 * Encrypts a string for the master key's public part with a salt, then checks that decryption with
 * the same salt gives the string back and that a different salt throws a CryptographicException.
 */
using System.Security.Cryptography;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using Xunit;

namespace Lantavo.Tests.Infra
{
    public class LantavoCryptoTests
    {
        [Fact]
        public void SecretEncryptedForTheMasterKeyDecryptsOnlyWithTheSameSalt()
        {
            using var master = new LantavoSimpleMasterSecretServerProvider();
            using var random = new LantavoStrongRandomNumberProvider();
            byte[] salt = { 1, 2, 3, 4 };

            var (cipher, gDh, nonce) = LantavoCryptoHelper.EncryptStringToBase64DHAesWithNonce(random, "card-key", master.PublicServerMasterKey, salt);

            Assert.Equal("card-key", master.Decrypt(cipher, gDh, salt, nonce));
            Assert.ThrowsAny<CryptographicException>(() => master.Decrypt(cipher, gDh, new byte[] { 9 }, nonce));
        }
    }
}
