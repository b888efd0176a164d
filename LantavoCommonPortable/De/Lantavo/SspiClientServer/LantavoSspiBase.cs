using NSspi;
using NSspi.Contexts;
using NSspi.Credentials;
using System;

namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// Base class for SSPI communication
    /// </summary>
    public abstract class LantavoSspiBase
    {
        /// <summary>
        /// Single fixed version string shared by all instances; it is not derived from the
        /// assembly.
        /// </summary>
        public static string CurrentVersion { get; } = "1.0.0.0";
        /// <summary>
        /// Shared lock object exposed so callers can serialize use of one context across threads;
        /// this class never takes it itself.
        /// </summary>
        public object SyncLock { get; } = new object();

        protected LantavoSspiBase() { }

        /// <summary>
        /// Abstract property
        /// </summary>
        public abstract Context Context
        {
            // Every signing and encryption method below reads this on each call, so after
            // RenewContext they use the new context.
            get;
        }
        /// <summary>
        /// Abstract method
        /// </summary>
        public abstract void RenewContext();

        /// <summary>
        /// Credential handle
        /// </summary>
        public Credential Credential
        {
            get;
            protected set;
        }      

        /// <summary>
        /// Imports a secure byte data message
        /// </summary>
        /// <returns> 
        /// A (valid, decryptedMessage) pair is returned. The boolean indicated whether the signature on the message is valid.
        /// The byte[] contains the extracted intended message in clear text.         
        /// </returns>
        public (bool valid, byte[] decryptedMessage) VerifySignature(byte[] signedMessage)
        {
            if (signedMessage == null)
            {
                throw new ArgumentNullException("signedMessage");
            }
            // The context separates signature from payload; an invalid signature is reported as
            // false, not thrown, so callers must check the flag before using the bytes.
            bool retVal = this.Context.VerifySignature(signedMessage, out byte[] decryptedMessage);
            return (retVal, decryptedMessage);
        }

        /// <summary>
        /// Calculates a signature on a message. 
        /// The returned byte[] contains the calculated signature and the signed message
        /// Signature and signed message are not separated.
        /// </summary>
        public byte[] MakeSignature(byte[] message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }            
            // The result holds signature and message together, so pass it whole to VerifySignature
            // on the other side.
            return Context.MakeSignature(message);
        }

        /// <summary>
        /// Encrypts a supplied message and returns cipher text (and signature)
        /// </summary>
        /// <returns> cyphertext </returns>        
        public byte[] Encrypt(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            // The output is the same shape the peer's Decrypt expects; do not split or trim it in
            // transit.
            return Context.Encrypt(input);
        }

        /// <summary>
        /// Decrypts a (for this client) encrypted message and returns clear text
        /// </summary>
        /// <returns>clear text</returns>        
        public byte[] Decrypt(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            return Context.Decrypt(input);
        }

        /// <summary>
        /// Authentication handshake state
        /// </summary>
        public LantavoAuthenticationHandshakeState AuthenticationHandshakeState { get; protected set; }


        /// <summary>
        /// Context attributes
        /// </summary>
        public ContextAttrib Attribute
        {
            get;
            protected set;
        }

    }
}
