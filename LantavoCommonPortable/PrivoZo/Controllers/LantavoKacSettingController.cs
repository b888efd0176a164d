/*
 * Supplies card reader settings by fetching them from the service in encrypted form and decrypting
 * the card keys locally. The request sends the public server master key of a
 * LantavoSimpleMasterSecretServerProvider. The same provider then decrypts each key from its
 * encrypted value, public key, salt and nonce.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrivoZo.Controllers
{
    public class LantavoKacSettingController : LantavoSettingController
    {
        private readonly ILantavoSimpleMasterSecretDecryptionProvider _simpleMasterSecretDecryptionProvider = new LantavoSimpleMasterSecretServerProvider();

        public LantavoKacSettingController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
            ILantavoMasterSecretEncryptionProvider masterSecretEncryptProvider, ILantavoProviders providers) 
            : base(communicationContext, changesManager, connectionController, masterSecretEncryptProvider, providers)
        {
        }

        protected override async Task<LantavoCardReaderSetting> GetCardReaderSetting()
        {
            LantavoCardReaderSetting cardReaderSetting = null;
            var simpleMasterSecretProvider = _simpleMasterSecretDecryptionProvider;
            if (simpleMasterSecretProvider != null)
            { 
                // When not logged on, no request is made and the method returns null.
                // ConfigureAwait(false) lets the rest of the method continue on a pool thread.
                var nullable = ConnectionController.IsLoggedOn ? await this.CommunicationContext.ExecuteAsync(service => service.ServiceGetEncryptedCardReaderSettings(this._simpleMasterSecretDecryptionProvider.PublicServerMasterKey), "service.ServiceGetServerSetting()").ConfigureAwait(false) : null;
                if (nullable?.CardKeyMode.HasValue == true)
                {
                    var cardKeyMode1 = nullable.CardKeyMode.GetValueOrDefault();
                    // Key A is decrypted only for modes other than zero and WriteE2P, up to
                    // WriteDES. The ciphertext, public key and salt must all be present, while the
                    // nonce is passed even if null. Otherwise CardKeyA keeps whatever value the
                    // service returned.
                    if (cardKeyMode1 != 0 && cardKeyMode1 != LantavoCardKeyMode.WriteE2P && cardKeyMode1 <= LantavoCardKeyMode.WriteDES && nullable.CardKeyAEncrypted != null && nullable.CardKeyAPublicKey != null && nullable.CardKeyASalt != null)
                        nullable.CardKeyA = this._simpleMasterSecretDecryptionProvider.Decrypt(nullable.CardKeyAEncrypted, nullable.CardKeyAPublicKey, nullable.CardKeyASalt, nullable.CardKeyANonce);
                }
                if (nullable?.CardKeyMode.HasValue == true)
                {
                    var cardKeyMode1 = nullable.CardKeyMode.GetValueOrDefault();
                    // Key B covers WriteE2P through WriteDES. As a result, WriteE2P yields only
                    // key B, modes between zero and WriteE2P yield only key A, and modes above
                    // WriteE2P up to WriteDES yield both keys.
                    if (cardKeyMode1 >= LantavoCardKeyMode.WriteE2P && cardKeyMode1 <= LantavoCardKeyMode.WriteDES && nullable.CardKeyBEncrypted != null && nullable.CardKeyBPublicKey != null && nullable.CardKeyBSalt != null)
                        nullable.CardKeyB = this._simpleMasterSecretDecryptionProvider.Decrypt(nullable.CardKeyBEncrypted, nullable.CardKeyBPublicKey, nullable.CardKeyBSalt, nullable.CardKeyBNonce);
                }
                cardReaderSetting = nullable;
            }
            return cardReaderSetting;
        }
    }
}
