/*
 * Holds accounting settings stored through data contracts: four flags, a domain setting and
 * per-field restrictions keyed by integer. Merge copies a complete other instance, while
 * MergeSetting2 applies a partial LantavoUserAccountingSetting in which null members mean "leave
 * unchanged" and reports what changed. MakeSetting builds the full setting in the other direction,
 * adding password members only on request. OnDeserialized restores a default domain setting when
 * the stored data had none.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace De.Lantavo.Common.Components
{
    [DataContract]
    public class LantavoUserAccountingManagerData
    {
        /// <summary>
        /// Name strings for the four flag properties; the print flag is stored under the different
        /// member name given on its property.
        /// </summary>
        public const string EnforceSecuredPrintPropertyName = "EnforceSecuredPrint";
        public const string ClearAccountingAfterSubmitPrintPropertyName = "ClearAccountingAfterSubmitPrint";
        public const string ClearAccountingAfterSubmitCopyPropertyName = "ClearAccountingAfterSubmitCopy";
        public const string ClearAccountingAfterSubmitScanPropertyName = "ClearAccountingAfterSubmitScan";

        [DataMember]
        public bool EnforceSecuredPrint { get; set; }
        
        /// <summary>
        /// Stored data uses the element name ClearAccountingAfterSubmit, so renaming the property
        /// does not change the stored format.
        /// </summary>
        [DataMember(Name = "ClearAccountingAfterSubmit")]
        public bool ClearAccountingAfterSubmitPrint { get; set; }
        
        [DataMember]
        public bool ClearAccountingAfterSubmitCopy { get; set; }
        
        [DataMember]
        public bool ClearAccountingAfterSubmitScan { get; set; }

        /// <summary>
        /// Optional in stored data. DataContractSerializer runs neither constructors nor property
        /// initializers, so a missing value would stay null without OnDeserialized.
        /// </summary>
        [DataMember(Name = "DomainSetting", IsRequired = false)]
        public LantavoDomainSetting DomainSetting { get; private set; } = LantavoDomainSetting.Create();

        /// <summary>
        /// Merge and MergeSetting2 change this dictionary's contents but never replace the
        /// dictionary.
        /// </summary>
        [DataMember(Name = "FieldRestrictions")]
        public LantavoAccountingFieldRestrictionDictionary FieldRestrictions { get; private set; } = new LantavoAccountingFieldRestrictionDictionary();

        public LantavoUserAccountingManagerData()
        {
            EnforceSecuredPrint = false;
            ClearAccountingAfterSubmitPrint = false;
            ClearAccountingAfterSubmitCopy = false;
            ClearAccountingAfterSubmitScan = false;
        }

        /// <summary>
        /// Runs after DataContractSerializer fills the members, replacing a missing domain setting
        /// so later calls can dereference DomainSetting.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if(DomainSetting == null)
            {
                DomainSetting = LantavoDomainSetting.Create();
            }
        }

        /// <summary>
        /// Overwrites all four flags, replaces the restrictions wholesale, and hands the domain
        /// setting to MergeOrInitialize. Unlike MergeSetting2 it reports no changes and removes
        /// restriction keys that the other instance lacks.
        /// </summary>
        public void Merge(LantavoUserAccountingManagerData other)
        {
            if(other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            EnforceSecuredPrint = other.EnforceSecuredPrint;
            ClearAccountingAfterSubmitPrint = other.ClearAccountingAfterSubmitPrint;
            ClearAccountingAfterSubmitCopy = other.ClearAccountingAfterSubmitCopy;
            ClearAccountingAfterSubmitScan = other.ClearAccountingAfterSubmitScan;

            // Clearing first drops stale keys and keeps Add from throwing on keys that are already
            // present.
            FieldRestrictions.Clear();

            foreach(var pair in other.FieldRestrictions)
            {
                FieldRestrictions.Add(pair.Key, pair.Value);
            }


            DomainSetting.MergeOrInitialize(other.DomainSetting);
        }

        /// <summary>
        /// Applies the setting and discards both change flags.
        /// </summary>
        public void MergeSetting(LantavoUserAccountingSetting setting)
        {
            MergeSetting2(setting);
        }

        /// <summary>
        /// Each nullable member is applied only when it has a value, and it counts as a change only
        /// when that value differs: EnforceSecuredPrint false with a setting of true flags a
        /// change, while a null member leaves the flag untouched. Throws for a null setting.
        /// </summary>
        public (bool anySettingChanged, bool domainSettingChanged) MergeSetting2(LantavoUserAccountingSetting setting)
        {
            if(setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            bool anySettingChanged = false;
            bool domainSettingChanged = false;

            if(setting.EnforceSecuredPrint != null)
            {
                // Once the flag is true the comparison is skipped, but the value is still
                // assigned.
                anySettingChanged = anySettingChanged || EnforceSecuredPrint != setting.EnforceSecuredPrint.Value;
                EnforceSecuredPrint = setting.EnforceSecuredPrint.Value;
            }

            if(setting.ClearAccountingAfterSubmitPrint != null)
            {
                anySettingChanged = anySettingChanged || ClearAccountingAfterSubmitPrint != setting.ClearAccountingAfterSubmitPrint.Value;
                ClearAccountingAfterSubmitPrint = setting.ClearAccountingAfterSubmitPrint.Value;
            }

            if(setting.ClearAccountingAfterSubmitCopy != null)
            {
                anySettingChanged = anySettingChanged || ClearAccountingAfterSubmitCopy != setting.ClearAccountingAfterSubmitCopy.Value;
                ClearAccountingAfterSubmitCopy = setting.ClearAccountingAfterSubmitCopy.Value;
            }

            if(setting.ClearAccountingAfterSubmitScan != null)
            {
                anySettingChanged = anySettingChanged || ClearAccountingAfterSubmitScan != setting.ClearAccountingAfterSubmitScan.Value;
                ClearAccountingAfterSubmitScan = setting.ClearAccountingAfterSubmitScan.Value;
            }

            domainSettingChanged = MergeSetting2DomainSetting(setting, domainSettingChanged);

            // Any domain change fires a single OnObjectChanged for the whole batch and also counts
            // as a setting change.
            if(domainSettingChanged)
            {
                DomainSetting.OnObjectChanged();
                anySettingChanged = true;
            }


            // Runs after the domain merge so its result is added to the flag already gathered.
            anySettingChanged = MergeSetting2FieldRestrictions(setting, anySettingChanged);


            return (anySettingChanged, domainSettingChanged);
        }

        /// <summary>
        /// Applies each non-null domain member and returns true if any of them differs from the
        /// current value or either dictionary merge reports a change. Strings are compared by value
        /// with != and ==.
        /// </summary>
        private bool MergeSetting2DomainSetting(LantavoUserAccountingSetting setting, bool domainSettingChanged)
        {
            if(setting.DomainServerPollingInterval != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.ServerPollingInterval != setting.DomainServerPollingInterval.Value;
                DomainSetting.ServerPollingInterval = setting.DomainServerPollingInterval.Value;
            }

            if(setting.DomainServerName != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.ServerName != setting.DomainServerName;
                DomainSetting.ServerName = setting.DomainServerName;
            }

            if(setting.DomainContainer != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.Container != setting.DomainContainer;
                DomainSetting.Container = setting.DomainContainer;
            }

            if(setting.DomainAllowAuthenticateByCard != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.AllowAuthenticateByCard != setting.DomainAllowAuthenticateByCard.Value;
                DomainSetting.AllowAuthenticateByCard = setting.DomainAllowAuthenticateByCard.Value;
            }

            if(setting.DomainSslUsage != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.SslUsage != setting.DomainSslUsage.Value;
                DomainSetting.SslUsage = setting.DomainSslUsage.Value;
            }

            if(setting.DomainUserName != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.UserName != setting.DomainUserName;
                DomainSetting.UserName = setting.DomainUserName;
            }

            if(setting.DomainPasswordEncrypted != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.PasswordEncrypted != setting.DomainPasswordEncrypted;
                DomainSetting.PasswordEncrypted = setting.DomainPasswordEncrypted;
            }

            if(setting.DomainPasswordSalt != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.PasswordSalt != setting.DomainPasswordSalt;
                DomainSetting.PasswordSalt = setting.DomainPasswordSalt;
            }

            if(setting.DomainPasswordNonce != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.PasswordNonce != setting.DomainPasswordNonce;
                DomainSetting.PasswordNonce = setting.DomainPasswordNonce;
            }

            if(setting.DomainPasswordPublicKey != null)
            {
                domainSettingChanged = domainSettingChanged || DomainSetting.PasswordPublicKey != setting.DomainPasswordPublicKey;
                DomainSetting.PasswordPublicKey = setting.DomainPasswordPublicKey;
            }

            // A dictionary is merged only when it is present and marked valid; the helper returns
            // true when the merge reports a change.
            domainSettingChanged = MergeSetting2DomainSettingDomainGroupToRole(setting, domainSettingChanged);
            domainSettingChanged = MergeSetting2DomainSettingDomainAttributeToProperty(setting, domainSettingChanged);
            return domainSettingChanged;
        }

        private bool MergeSetting2DomainSettingDomainAttributeToProperty(LantavoUserAccountingSetting setting, bool domainSettingChanged)
        {
            // Because && stops early, MergeAttributeToPropertyDictionary is called only for a
            // present, valid dictionary.
            if(setting.DomainAttributeToPropertyDictionary != null &&
               setting.DomainAttributeToPropertyDictionaryIsValid && DomainSetting.MergeAttributeToPropertyDictionary(
                   setting.DomainAttributeToPropertyDictionary))
            {
                domainSettingChanged = true;
            }

            return domainSettingChanged;
        }

        private bool MergeSetting2DomainSettingDomainGroupToRole(LantavoUserAccountingSetting setting, bool domainSettingChanged)
        {
            if(setting.DomainGroupToRoleDictionary != null &&
               setting.DomainGroupToRoleDictionaryIsValid && DomainSetting.MergeGroupToRoleDictionary(
                   setting.DomainGroupToRoleDictionary))
            {
                domainSettingChanged = true;
            }

            return domainSettingChanged;
        }

        /// <summary>
        /// Adds or updates keys and never removes them, so setting.FieldRestriction must not be
        /// null. Existing {1:A} with {1:A, 2:B} flags a change for the new key 2 and ends as {1:A,
        /// 2:B}.
        /// </summary>
        private bool MergeSetting2FieldRestrictions(LantavoUserAccountingSetting setting, bool anySettingChanged)
        {
            foreach(var pair in setting.FieldRestriction)
            {
                anySettingChanged = anySettingChanged || !FieldRestrictions.ContainsKey(pair.Key) || FieldRestrictions[pair.Key] != pair.Value;
                FieldRestrictions[pair.Key] = pair.Value;
            }

            return anySettingChanged;
        }

        /// <summary>
        /// Takes a full snapshot of the current values. Both dictionary flags are set valid so that
        /// passing the result to MergeSetting2 applies the dictionaries as well. Without
        /// includePassword, the four password members are not copied and keep the new setting's
        /// defaults.
        /// </summary>
        public LantavoUserAccountingSetting MakeSetting(bool includePassword)
        {
            LantavoUserAccountingSetting setting = new LantavoUserAccountingSetting
                                               {
                                                   EnforceSecuredPrint = EnforceSecuredPrint,
                                                   ClearAccountingAfterSubmitPrint = ClearAccountingAfterSubmitPrint,
                                                   ClearAccountingAfterSubmitCopy = ClearAccountingAfterSubmitCopy,
                                                   ClearAccountingAfterSubmitScan = ClearAccountingAfterSubmitScan,
                                                   
                                                   DomainServerPollingInterval = DomainSetting.ServerPollingInterval,
                                                   DomainServerName = DomainSetting.ServerName,
                                                   DomainContainer = DomainSetting.Container,
                                                   DomainAllowAuthenticateByCard = DomainSetting.AllowAuthenticateByCard,
                                                   DomainSslUsage = DomainSetting.SslUsage,
                                                   DomainUserName = DomainSetting.UserName,

                                                   DomainGroupToRoleDictionaryIsValid = true,
                                                   DomainAttributeToPropertyDictionaryIsValid = true
                                               };
            
            if(includePassword)
            {
                setting.DomainPasswordEncrypted = DomainSetting.PasswordEncrypted;
                setting.DomainPasswordSalt = DomainSetting.PasswordSalt;
                setting.DomainPasswordNonce = DomainSetting.PasswordNonce;
                setting.DomainPasswordPublicKey = DomainSetting.PasswordPublicKey;
            }

            // Writes through the indexer into dictionaries the new setting already holds, so
            // repeated keys overwrite and cannot throw.
            foreach(var pair in DomainSetting.GroupToRoleDictionary)
            {
                setting.DomainGroupToRoleDictionary[pair.Key] = pair.Value;
            }

            foreach(var pair in DomainSetting.AttributeToPropertyDictionary)
            {
                setting.DomainAttributeToPropertyDictionary[pair.Key] = pair.Value;
            }

            foreach(var pair in this.FieldRestrictions)
            {
                setting.FieldRestriction[pair.Key] = pair.Value;
            }

            return setting;
        }
    }

    /// <summary>
    /// Gives the restriction dictionary a fixed collection contract name and item name for stored
    /// data, and supports the Serializable path through the protected constructor.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "AccountingFieldRestrictionDictionary", ItemName = "Item")]
    public class LantavoAccountingFieldRestrictionDictionary : Dictionary<int, LantavoAccountingFieldRestriction>
    {
        /// <summary>
        /// Used by the base Dictionary's ISerializable deserialization to rebuild the entries.
        /// </summary>
        protected LantavoAccountingFieldRestrictionDictionary(System.Runtime.Serialization.SerializationInfo info,
                                                          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public LantavoAccountingFieldRestrictionDictionary()
        {
        }
    }
}
