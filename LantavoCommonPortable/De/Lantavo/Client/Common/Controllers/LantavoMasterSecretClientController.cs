/*
 * Keeps a local copy of the server's public master key and encrypts strings against it for other
 * components, since it registers itself as the providers' MasterSecretEncryptionProvider. The key
 * is refreshed by a task execution helper that is mapped to LantavoChanges.DataChange, and it is
 * null while not logged on. The three Encrypt overloads differ only in where the salt comes from:
 * fresh random bytes, the current session salt, or the caller. Each returns the cipher text, the
 * public value from the key exchange, the salt used and the IV.
 */
#nullable disable
namespace De.Lantavo.Client.Common.Controllers {
    using System;
    using System.Threading.Tasks;

    using global::De.Lantavo.Common;
    using global::De.Lantavo.Common.Crypto;
    using global::De.Lantavo.Common.Model;

    using Ninject;

    public sealed class LantavoMasterSecretClientController : LantavoController, IDisposable, ILantavoMasterSecretEncryptionProvider {
        private readonly LantavoStrongRandomNumberProvider _strongRandomNumberProvider = new();
        private readonly ILantavoProviders _providers;

        private readonly LantavoTaskExecutionHelper _executorUpdatePublicServerMasterKey;

        public string PublicServerMasterKey { get; private set; }

        [Inject]
        public LantavoMasterSecretClientController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            ILantavoProviders providers
        ) : base(communicationContext, changesManager, connectionController) {

            _providers = providers ?? throw new ArgumentNullException(nameof(providers));

            // The worker is wrapped in an execution helper so that key refreshes run through that
            // helper rather than being called directly.
            _executorUpdatePublicServerMasterKey = new LantavoTaskExecutionHelper("UserAccountingController" + "-UpdatePublicServerMasterKey").SetWorker(UpdatePublicServerMasterKeyViaExecutionHelperAsync);

            providers.MasterSecretEncryptionProvider = this;

            FinalizeConstructor(
                null
                , new ChangeDictionary {
                    {LantavoChanges.DataChange, _executorUpdatePublicServerMasterKey}
                });
        }



        /// <summary>
        /// Exceptions thrown while starting the service call are traced and turned into a completed
        /// task with a null key. The task returned by Execute is passed back unawaited.
        /// </summary>
        private Task<string> GetPublicServerMasterKeyAsync() {
            try {
                return CommunicationContext.Execute(service => service.ServiceGetPublicServerMasterKeyAsync(), $"service.{nameof(ILantavoService.ServiceGetPublicServerMasterKeyAsync)}()", nameof(GetPublicServerMasterKeyAsync));
            }
            catch (Exception exception) {
                LantavoTracer.TraceException(exception);
                return Task.FromResult((string)null);
            }
        }

        private async Task UpdatePublicServerMasterKeyViaExecutionHelperAsync() {
            // When not logged on, the server is not asked and the key becomes null.
            var value = ConnectionController.IsLoggedOn ? await GetPublicServerMasterKeyAsync().ConfigureAwait(false) : null;
            PublicServerMasterKey = value ?? null;
        }

        public void UpdatePublicServerMasterKey(string key) {
        }


        /// <summary>
        /// Generates 32 random bytes and uses them as the salt, so each call is salted differently.
        /// The salt is returned so the caller can keep it with the cipher.
        /// </summary>
        public (string cipher, string publicKey, byte[] salt, byte[] iv) Encrypt(string plaintext) {
            var randomDH = new byte[32];
            _strongRandomNumberProvider.GetBytes(randomDH);
            return Encrypt(plaintext, randomDH);
        }
        

        public (string cipher, string publicKey, byte[] salt, byte[] iv) EncryptWithSessionSalt(string plaintext) {
            return Encrypt(plaintext, _providers.ChangingSessionSaltProvider.GetActualSalt());
        }


        /// <summary>
        /// Delegates the encryption to LantavoCryptoHelper with the stored server key, and hands
        /// the same salt back alongside the cipher, public value and IV.
        /// </summary>
        public (string cipher, string publicKey, byte[] salt, byte[] iv) Encrypt(string plaintext, byte[] salt) {
            if (salt == null) { throw new ArgumentNullException(nameof(salt)); }

            var (cipher, gDh, iv) = LantavoCryptoHelper.EncryptStringToBase64DHAesWithNonce(_strongRandomNumberProvider, plaintext, PublicServerMasterKey, salt);
            return (cipher, gDh, salt, iv);
        }




        #region IDisposable

        private bool _disposed;


        /// <summary>
        /// The _disposed flag makes repeated Dispose calls harmless, so the random number provider
        /// is disposed at most once.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    _strongRandomNumberProvider?.Dispose();
                }
                _disposed = true;
            }
        }



        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
