/*
 * Tests LantavoSspiBase signing and encryption without a network handshake. Peer builds its
 * Context from a Negotiate credential and a fixed session key, so two separately built peers given
 * the same SessionKey act as the two ends of one connection. Each test makes one peer to produce a
 * message and a fresh peer to check or decrypt it.
 */
using System;
using System.Text;
using De.Lantavo.SspiClientServer;
using NSspi.Contexts;
using NSspi.Credentials;
using Xunit;

namespace Lantavo.Tests.Net
{
    public class LantavoSspiTests
    {
        /// <summary>
        /// One side of an authenticated connection, holding the context its handshake produced.
        /// </summary>
        private sealed class Peer : LantavoSspiBase
        {
            private readonly byte[] _sessionKey;
            private Context _context;

            public Peer(byte[] sessionKey)
            {
                _sessionKey = sessionKey;
                // Credential has to be set before RenewContext, which builds the context from it.
                Credential = new Credential("Negotiate");
                RenewContext();
            }

            public override Context Context => _context;

            public override void RenewContext()
            {
                _context = new Context(Credential, _sessionKey);
            }
        }

        private static readonly byte[] SessionKey = Encoding.ASCII.GetBytes("session key agreed in handshake");
        private static readonly byte[] Message = Encoding.UTF8.GetBytes("log on: user=admin");

        [Fact]
        public void MessageSignedByClientVerifiesOnServer()
        {
            var signed = new Peer(SessionKey).MakeSignature(Message);

            var (valid, message) = new Peer(SessionKey).VerifySignature(signed);

            Assert.True(valid);
            Assert.Equal(Message, message);
        }

        [Fact]
        public void AlteredMessageDoesNotVerify()
        {
            var signed = new Peer(SessionKey).MakeSignature(Message);
            // Flipping one bit of the signed buffer must make verification fail.
            signed[6] ^= 0x01;

            Assert.False(new Peer(SessionKey).VerifySignature(signed).valid);
        }

        [Fact]
        public void EncryptedMessageDecryptsOnOtherSide()
        {
            var cipher = new Peer(SessionKey).Encrypt(Message);

            // Encrypt must change the bytes, not just pass them through.
            Assert.NotEqual(Message, cipher);
            Assert.Equal(Message, new Peer(SessionKey).Decrypt(cipher));
        }

        [Fact]
        public void NullMessageIsRefused()
        {
            // A null buffer is rejected with ArgumentNullException rather than reported as an
            // invalid signature.
            Assert.Throws<ArgumentNullException>(() => new Peer(SessionKey).VerifySignature(null));
        }
    }
}
