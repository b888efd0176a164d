/*
 * Holds the persisted settings of one mailbox as a data-contract list entry: its type, group,
 * connection data, credentials, naming schema, scan target and capability flags. Most setters
 * compare the new value with the stored one and raise a property change only when it differs.
 * Instances come from a mailbox type, from explicit values, or as a copy through CopyContentFrom.
 * DisplayFullPath is not serialized; it is rebuilt from DisplayName in the constructors, in
 * CopyContentFrom and after deserialization, while OnDeserializing supplies defaults for flags
 * that older data may lack. Static helpers fill a naming schema's run of '#' placeholders with a
 * counter, make sure a schema has such a run, and build a sort key that puts removable storage
 * devices first.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Common
{
    /// <summary>
    /// KnownType lets a LantavoMailboxObject be serialized and read back where the contract
    /// declares a wider type, such as the ILantavoFileInfoBasic of DefaultScanTargetFolder.
    /// </summary>
    [DataContract]
    [KnownType(typeof (LantavoMailboxObject))]
    public class LantavoMailboxInfo : LantavoListEntry<LantavoMailboxInfo, LantavoMailboxInfoIconKey>
    {
        /// <summary>
        /// The RegularExpression attribute only matters where DataAnnotations validation is run,
        /// and it accepts null or empty values; the setter itself stores any string, and the
        /// mailbox-type constructor assigns an empty one.
        /// </summary>
        [DataMember]
        [RegularExpression("(?i)\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z")]
        public string SenderEmailAddress
        {
            get => _senderEmailAddress;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change and raises the notification.
                if (string.Equals(_senderEmailAddress, value, StringComparison.Ordinal))
                    return;
                _senderEmailAddress = value;
                OnPropertyChanged(SenderEmailAddressPropertyName);
            }
        }

        [DataMember]
        public int MailboxTypeId
        {
            get => _mailboxTypeId;
            set
            {
                // This guard keeps repeated assignments of an equal value from raising
                // PropertyChanged; the other setters in this class follow the same pattern.
                if (value == _mailboxTypeId)
                {
                    return;
                }
                _mailboxTypeId = value;
                OnPropertyChanged(MailboxTypeIdPropertyName);
            }
        }

        [DataMember]
        public LantavoMailboxGroup Group
        {
            get => _group;
            set
            {
                if (value == _group)
                {
                    return;
                }
                _group = value;
                OnPropertyChanged(GroupPropertyName);
            }
        }

        [DataMember]
        public bool IsLocal
        {
            get => _isLocal;
            set
            {
                if (value == _isLocal)
                {
                    return;
                }
                _isLocal = value;
                OnPropertyChanged(IsLocalPropertyName);
            }
        }

        [DataMember]
        public string UserName
        {
            get => _userName;

            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                    return;
                _userName = value;
                OnPropertyChanged(UserNamePropertyName);
            }
        }

        [DataMember]
        // ReSharper disable once ConvertToAutoProperty
        public bool PasswordIsSet
        {
            get { return _passwordIsSet; }
            set
            {
                if (_passwordIsSet == value)
                    return;
                _passwordIsSet = value;
                OnPropertyChanged("PasswordIsSet");
            }
        }

        /// <summary>
        /// Password has no field and no DataMember. The getter decrypts EncryptedPassword on every
        /// read and the setter stores only the encrypted form, so EncryptedPassword is what gets
        /// serialized and compared on the way in.
        /// </summary>
        public string Password
        {
            get => LantavoNewToolsPortable.SimpleDecrypt(EncryptedPassword);
            set => EncryptedPassword = LantavoNewToolsPortable.SimpleEncrypt(value);
        }

        [DataMember]
        public string EncryptedPassword
        {
            get => _encryptedPassword;
            set
            {
                // Both names are raised because Password is computed from this field, so anything
                // bound to either property sees the change.
                if (_encryptedPassword != value)
                {
                    _encryptedPassword = value;
                    OnPropertyChanged(EncryptedPasswordPropertyName);
                    OnPropertyChanged(PasswordPropertyName);
                }
            }
        }

        [DataMember]
        public string Url
        {
            get => _url;
            set
            {
                if (value == _url)
                {
                    return;
                }
                _url = value;
                OnPropertyChanged(UrlPropertyName);
            }
        }

        /// <summary>Key of the localized name shown for the mailbox, as for a local drive.</summary>
        [DataMember]
        public string LocalizationKey { get; set; }

        [DataMember]
        public string Unc
        {
            get => _unc;
            set
            {
                if (value == _unc)
                {
                    return;
                }
                _unc = value;
                OnPropertyChanged(UncPropertyName);
            }
        }

        [DataMember]
        public string Server
        {
            get => _server;
            set
            {
                if (value == _server)
                {
                    return;
                }
                _server = value;
                OnPropertyChanged(ServerPropertyName);
            }
        }

        [DataMember]
        public int Port
        {
            get => _port;
            set
            {
                if (value == _port)
                {
                    return;
                }
                _port = value;
                OnPropertyChanged(PortPropertyName);
            }
        }

        [DataMember]
        public Guid MailboxFolderId
        {
            get => _mailboxFolderId;
            set
            {
                if (value == _mailboxFolderId)
                {
                    return;
                }
                _mailboxFolderId = value;
                OnPropertyChanged(MailboxFolderIdPropertyName);
            }
        }

        /// <summary>
        /// Arrays compare by reference here, so assigning a new array with identical bytes still
        /// raises the notification, while changing bytes inside the current array raises none.
        /// </summary>
        [DataMember]
        public byte[] MailboxLogo
        {
            get => _mailboxLogo;
            set
            {
                if (value == _mailboxLogo)
                {
                    return;
                }
                _mailboxLogo = value;
                OnPropertyChanged(MailboxLogoPropertyName);
            }
        }

        /// <summary>
        /// The pattern holds a run of NumberPlaceholderChar that ExpandNamingSchema replaces with
        /// the zero-padded NamingSchemaCounter.
        /// </summary>
        [DataMember]
        public string NamingSchema
        {
            get => _namingSchema;
            set
            {
                if (value == _namingSchema)
                {
                    return;
                }
                _namingSchema = value;
                OnPropertyChanged(NamingSchemaPropertyName);
            }
        }

        /// <summary>
        /// Both constructors start the counter at 1; ExpandNamingSchema pads it to the width of the
        /// placeholder run.
        /// </summary>
        [DataMember]
        public int NamingSchemaCounter
        {
            get => _namingSchemaCounter;
            set
            {
                if (value == _namingSchemaCounter)
                {
                    return;
                }
                _namingSchemaCounter = value;
                OnPropertyChanged(NamingSchemaCounterPropertyName);
            }
        }

        [DataMember]
        public string LocalCallbackAddress
        {
            get => _localCallbackAddress;
            set
            {
                if (value == _localCallbackAddress)
                {
                    return;
                }
                _localCallbackAddress = value;
                OnPropertyChanged(LocalCallbackAddressPropertyName);
            }
        }

        [DataMember]
        public string CloudServicesProxyAddress
        {
            get => _cloudServicesProxyAddress;
            set
            {
                if (value == _cloudServicesProxyAddress)
                {
                    return;
                }
                _cloudServicesProxyAddress = value;
                OnPropertyChanged(CloudServicesProxyAddressPropertyName);
            }
        }

        /// <summary>
        /// The property is interface-typed, so the guard and the equality methods compare
        /// references. When it is null, ScanTargetFolder falls back to DisplayName for local
        /// mailboxes and to an empty string otherwise.
        /// </summary>
        [DataMember]
        public ILantavoFileInfoBasic DefaultScanTargetFolder
        {
            get => _defaultScanTargetFolder;
            set
            {
                if (value == _defaultScanTargetFolder)
                {
                    return;
                }
                _defaultScanTargetFolder = value;
                OnPropertyChanged(DefaultScanTargetFolderPropertyName);
            }
        }

        [DataMember]
        [RegularExpression("(?i)\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z")]
        public string RecipientEmailAddress
        {
            get => _recipientEmailAddress;
            set
            {
                if (value == _recipientEmailAddress)
                {
                    return;
                }
                _recipientEmailAddress = value;
                OnPropertyChanged(RecipientEmailAddressPropertyName);
            }
        }

        /// <summary>
        /// IsRequired = false lets data without this member load. The field then keeps its enum
        /// default unless the obsolete UseUserEmailAsRecipient member sets it.
        /// </summary>
        [DataMember(IsRequired = false)]
        public LantavoEmailAddressMode EmailRecipientMode
        {
            get => _emailRecipientMode;
            set
            {
                if (value == _emailRecipientMode)
                {
                    return;
                }
                _emailRecipientMode = value;
                OnPropertyChanged(EmailRecipientModePropertyName);
            }
        }

        // this is here to remain compatible to older versions of LANTAVO
        [DataMember(IsRequired = false)]

#pragma warning disable 618
        [Obsolete("Kept for compatibility, to allow old XML be read correctly")]
        protected bool UseUserEmailAsRecipient
#pragma warning restore 618
        {
            // The getter is true only in UserEmail mode, so data written now still carries a
            // legacy flag that matches the current mode.
            get => EmailRecipientMode == LantavoEmailAddressMode.UserEmail;
            set
            {
                // Only true is mapped, to UserEmail. A false value is ignored and never moves the
                // mode to any other value.
                if (value)
                    EmailRecipientMode = LantavoEmailAddressMode.UserEmail;
            }
        }

        [DataMember]
        public string RootFolder
        {
            get => _rootFolder;
            set
            {
                if (value == _rootFolder)
                {
                    return;
                }
                _rootFolder = value;
                OnPropertyChanged(RootFolderPropertyName);
            }
        }

        [DataMember]
        public bool UseSsl
        {
            get => _useSsl;
            set
            {
                if (value == _useSsl)
                {
                    return;
                }
                _useSsl = value;
                OnPropertyChanged(UseSslPropertyName);
            }
        }

        [DataMember]
        public LantavoMailboxStatus Status
        {
            get => _status;
            set
            {
                if (value == _status)
                {
                    return;
                }
                _status = value;
                OnPropertyChanged(StatusPropertyName);
            }
        }

        // not persisted
        public LantavoMailboxConnectionState LastValidState
        {
            get => _lastValidState;
            set
            {
                if (_lastValidState == value)
                    return;
                _lastValidState = value;
                OnPropertyChanged(LastValidStatePropertyName);
            }
        }

        // not persisted
        public string DisplayFullPath
        {
            get { return _displayFullPath; }
            // The setter is private, so DisplayFullPath changes only through the constructors,
            // CopyContentFrom and OnDeserialized.
            private set
            {
                if (_displayFullPath == value)
                    return;
                _displayFullPath = value;
                OnPropertyChanged(DisplayFullPathPropertyName);
            }
        }

        /// <summary>
        /// The five capability flags start as true through field initializers, the private
        /// constructor and OnDeserializing. The mailbox-type constructor and CopyContentFrom
        /// overwrite them with the values of their source.
        /// </summary>
        [DataMember]
        public bool CanBeWritten
        {
            get => _canBeWritten;
            set
            {
                if (_canBeWritten == value)
                    return;
                _canBeWritten = value;
                OnPropertyChanged(CanBeWrittenPropertyName);
            }
        }

        [DataMember]
        public bool CanBeRead
        {
            get => _canBeRead;
            set
            {
                if (_canBeRead == value)
                    return;
                _canBeRead = value;
                OnPropertyChanged(CanBeReadPropertyName);
            }
        }

        [DataMember]
        public bool CanBeCleaned
        {
            get => _canBeCleaned;
            set
            {
                if (_canBeCleaned == value)
                    return;
                _canBeCleaned = value;
                OnPropertyChanged(CanBeCleanedPropertyName);
            }
        }

        [DataMember]
        public bool CanBeTransfered
        {
            get => _canBeTransfered;
            set
            {
                if (_canBeTransfered == value)
                    return;
                _canBeTransfered = value;
                OnPropertyChanged(CanBeTransferedPropertyName);
            }
        }

        [DataMember]
        public bool CanTestConnection
        {
            get => _canTestConnection;
            set
            {
                if (_canTestConnection == value)
                    return;
                _canTestConnection = value;
                OnPropertyChanged(CanTestConnectionPropertyName);
            }
        }

        /// <summary>
        /// Without a DataMember this URL exists only in memory. Uri's == compares values, so
        /// assigning an equal Uri raises nothing.
        /// </summary>
        public Uri DirectAuthorizationCompletedCallbackUrl
        {
            get { return _directAuthorizationCompletedCallbackUrl; }
            set
            {
                if (_directAuthorizationCompletedCallbackUrl == value)
                    return;
                _directAuthorizationCompletedCallbackUrl = value;
                OnPropertyChanged(DirectAuthorizationCompletedCallbackUrlPropertyName);
            }
        }

        /// <summary>
        /// The member is optional and OnDeserializing presets it to true, so data that lacks it
        /// loads as true rather than false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool ShowOverwriteWarning
        {
            get => _showOverwriteWarning;
            set
            {
                if (_showOverwriteWarning == value) return;
                _showOverwriteWarning = value;
                OnPropertyChanged(ShowOverwriteWarningPropertyName);
            }
        }

        /// <summary>
        /// Optional like ShowOverwriteWarning; OnDeserializing presets it to false for data that
        /// lacks it.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool ManualEntry
        {
            get => _manualEntry;
            set
            {
                if (_manualEntry == value) return;
                _manualEntry = value;
                OnPropertyChanged(ManualEntryPropertyName);
            }
        }


        /// <summary>
        /// The this() call runs first and sets the capability flags. After that come the explicit
        /// values, in an order that matters for DisplayFullPath. SenderEmailAddress, Port,
        /// MailboxLogo and the two address properties keep their type defaults.
        /// </summary>
        public LantavoMailboxInfo(int mailboxTypeId, string displayName, bool isLocal, LantavoMailboxGroup group, string namingSchema)
            : this()
        {
            MailboxTypeId = mailboxTypeId;
            DisplayName = displayName;
            // This must follow the DisplayName assignment because CreateDisplayFullPath reads it.
            // For example, "Scans" gives "\Mailbox\Scans".
            DisplayFullPath = CreateDisplayFullPath();
            IsLocal = isLocal;
            UserName = string.Empty;
            // Going through the Password setter leaves EncryptedPassword holding the encrypted
            // form of an empty string rather than null.
            Password = string.Empty;
            // Each new mailbox gets a fresh folder id, which ValueEquals and ContentEquals both
            // compare.
            MailboxFolderId = Guid.NewGuid();
            NamingSchema = namingSchema;
            NamingSchemaCounter = 1;
            DefaultScanTargetFolder = null;
            RootFolder = string.Empty;
            Group = group;
            Url = string.Empty;
            Unc = string.Empty;
            Server = string.Empty;
            RecipientEmailAddress = string.Empty;
            EmailRecipientMode = LantavoEmailAddressMode.Explicit;
            UseSsl = false;
            Status = LantavoMailboxStatus.None;
            TagType = LantavoTagType.UserTag;
        }

        public LantavoMailboxInfo(LantavoMailboxInfo mailboxInfo)
            : this()
        {
            if (mailboxInfo == null)
            {
                throw new ArgumentNullException(nameof(mailboxInfo));
            }

            // With ignoreId false the identifier is copied as well. The two-argument overload also
            // copies the password, so the new instance matches the source except for the members
            // CopyContentFrom leaves out.
            CopyContentFrom(mailboxInfo, false);
        }

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string SenderEmailAddressPropertyName = nameof(SenderEmailAddress);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string MailboxTypeIdPropertyName = nameof(MailboxTypeId);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string GroupPropertyName = nameof(Group);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string IsLocalPropertyName = nameof(IsLocal);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string UserNamePropertyName = nameof(UserName);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string PasswordPropertyName = nameof(Password);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string EncryptedPasswordPropertyName = nameof(EncryptedPassword);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string UrlPropertyName = nameof(Url);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string UncPropertyName = nameof(Unc);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string ServerPropertyName = nameof(Server);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string PortPropertyName = nameof(Port);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string MailboxFolderIdPropertyName = nameof(MailboxFolderId);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string MailboxLogoPropertyName = nameof(MailboxLogo);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string NamingSchemaPropertyName = nameof(NamingSchema);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string NamingSchemaCounterPropertyName = nameof(NamingSchemaCounter);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string LocalCallbackAddressPropertyName = nameof(LocalCallbackAddress);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string CloudServicesProxyAddressPropertyName = nameof(CloudServicesProxyAddress);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string DefaultScanTargetFolderPropertyName = nameof(DefaultScanTargetFolder);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string RecipientEmailAddressPropertyName = nameof(RecipientEmailAddress);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string EmailRecipientModePropertyName = nameof(EmailRecipientMode);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string RootFolderPropertyName = nameof(RootFolder);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string UseSslPropertyName = nameof(UseSsl);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string StatusPropertyName = nameof(Status);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string LastValidStatePropertyName = nameof(LastValidState);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string DisplayFullPathPropertyName = nameof(DisplayFullPath);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string CanBeWrittenPropertyName = nameof(CanBeWritten);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string CanBeReadPropertyName = nameof(CanBeRead);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string CanBeCleanedPropertyName = nameof(CanBeCleaned);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string CanBeTransferedPropertyName = nameof(CanBeTransfered);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string CanTestConnectionPropertyName = nameof(CanTestConnection);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string DirectAuthorizationCompletedCallbackUrlPropertyName = nameof(DirectAuthorizationCompletedCallbackUrl);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string ShowOverwriteWarningPropertyName = nameof(ShowOverwriteWarning);

        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public const string ManualEntryPropertyName = nameof(ManualEntry);

        /// <summary>
        /// CreateSortKey compares MailboxTypeId with this value to sort removable storage devices
        /// ahead of all other mailboxes.
        /// </summary>
        public const int RemovableStorageDeviceMailboxTypeId = -1;

        public const int FileSystemModuleMailboxTypeId = 1;

        public const int FileSystemModuleMailboxId = 5;

        /// <summary>
        /// This character marks the digit positions in a naming schema; ExpandNamingSchema replaces
        /// the whole run from the first to the last occurrence.
        /// </summary>
        public const char NumberPlaceholderChar = '#';

        private int _mailboxTypeId;

        private LantavoMailboxGroup _group;

        private bool _isLocal;

        private string _userName;

        private string _url;

        private int _port;

        private Guid _mailboxFolderId;

        private byte[] _mailboxLogo;

        private string _namingSchema;

        private int _namingSchemaCounter;

        private string _localCallbackAddress;

        private string _cloudServicesProxyAddress;

        private ILantavoFileInfoBasic _defaultScanTargetFolder;

        private string _rootFolder;

        private bool _useSsl;

        private string _unc;

        private string _server;

        private LantavoMailboxStatus _status;

        /// <summary>
        /// Field initializers apply on normal construction only. For deserialized objects
        /// OnDeserialized assigns this value instead.
        /// </summary>
        private string _displayFullPath = string.Empty;

        private string _senderEmailAddress;

        /// <summary>
        /// These true initializers give every constructor, including the mailbox-type one that
        /// skips this(), a starting value of true for the capability flags.
        /// </summary>
        private bool _canBeWritten = true;

        private bool _canBeRead = true;

        private bool _canBeCleaned = true;

        private bool _canBeTransfered = true;

        private bool _canTestConnection = true;

        private bool _passwordIsSet;

        private string _encryptedPassword;

        private string _recipientEmailAddress;

        private LantavoEmailAddressMode _emailRecipientMode;

        private LantavoMailboxConnectionState _lastValidState;

        private Uri _directAuthorizationCompletedCallbackUrl;

        /// <summary>
        /// OnDeserializing repeats this default for deserialized objects, which do not run field
        /// initializers.
        /// </summary>
        private bool _showOverwriteWarning = true;

        private bool _manualEntry = false;

        /// <summary>
        /// The fields already hold true from their initializers, so these assignments hit the
        /// equality guards and raise no notifications. This constructor is reached through this()
        /// from the public constructors.
        /// </summary>
        private LantavoMailboxInfo()
        {
            CanBeCleaned = true;
            CanBeRead = true;
            CanBeTransfered = true;
            CanBeWritten = true;
            CanTestConnection = true;
        }

        /// <summary>
        /// This constructor does not chain to this(); the field initializers still provide true
        /// before the flags are taken from the mailbox type. Url, Unc, Server,
        /// RecipientEmailAddress and TagType are not set here and keep their defaults.
        /// </summary>
        public LantavoMailboxInfo(LantavoMailboxType mailboxType)
        {
            if (mailboxType == null)
            {
                throw new ArgumentNullException(nameof(mailboxType));
            }

            MailboxTypeId = mailboxType.MailboxTypeId;
            DisplayName = mailboxType.DisplayName;
            // This builds the same string as CreateDisplayFullPath, from the DisplayName assigned
            // just above.
            DisplayFullPath = "\\" + "Mailbox" + "\\" + DisplayName;
            IsLocal = false;
            SenderEmailAddress = string.Empty;
            MailboxFolderId = Guid.NewGuid();
            // The result is "scan" followed by four placeholder characters, "scan####", which
            // ExpandNamingSchema turns into "scan0001" for counter 1.
            NamingSchema = "scan" + NumberPlaceholderChar.ToString(CultureInfo.InvariantCulture) + NumberPlaceholderChar + NumberPlaceholderChar + NumberPlaceholderChar;
            NamingSchemaCounter = 1;
            Group = mailboxType.Group;
            MailboxLogo = mailboxType.MailboxLogo;
            DefaultScanTargetFolder = null;
            RootFolder = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            Status = LantavoMailboxStatus.None;
            CanBeCleaned = mailboxType.CanBeCleaned;
            CanBeRead = mailboxType.CanBeRead;
            CanBeTransfered = mailboxType.CanBeTransfered;
            CanBeWritten = mailboxType.CanBeWritten;
            CanTestConnection = mailboxType.CanTestConnection;
        }

        /// <summary>
        /// The method starts from ValueEqualsBase with ignoreId and ignoreIsActive passed through,
        /// then compares each member in turn. If other is null, the base result is returned as is.
        /// Address, credential and path-like strings compare case-insensitively, while NamingSchema
        /// and RootFolder compare ordinally and case-sensitively. Unlike ContentEquals, this method
        /// does not check the runtime type, DisplayName or UserSid itself.
        /// </summary>
        public override bool ValueEquals(LantavoMailboxInfo other, bool ignoreId, bool ignoreIsActive)
        {
            bool result = ValueEqualsBase(other, ignoreId, ignoreIsActive);

            if (result && other != null)
            {
                result = result && MailboxTypeId == other.MailboxTypeId;
                result = result && IsLocal == other.IsLocal;
                result = result && string.Equals(SenderEmailAddress, other.SenderEmailAddress, StringComparison.OrdinalIgnoreCase);
                result = result && string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase);
                // Reading Password decrypts both sides before comparing, and the comparison
                // ignores case.
                result = result && string.Equals(Password, other.Password, StringComparison.OrdinalIgnoreCase);
                result = result && string.Equals(Url, other.Url, StringComparison.OrdinalIgnoreCase);
                result = result && string.Equals(Unc, other.Unc, StringComparison.OrdinalIgnoreCase);
                result = result && string.Equals(Server, other.Server, StringComparison.OrdinalIgnoreCase);
                result = result && string.Equals(RecipientEmailAddress, other.RecipientEmailAddress, StringComparison.OrdinalIgnoreCase);
                result = result && Port == other.Port;
                result = result && MailboxFolderId == other.MailboxFolderId;
                // This compares array references, so two separate arrays with the same bytes count
                // as different; DefaultScanTargetFolder below is likewise compared by reference.
                result = result && MailboxLogo == other.MailboxLogo;
                result = result && NamingSchema == other.NamingSchema;
                result = result && Group == other.Group;
                result = result && NamingSchemaCounter == other.NamingSchemaCounter;
                result = result && DefaultScanTargetFolder == other.DefaultScanTargetFolder;
                result = result && RootFolder == other.RootFolder;
                result = result && UseSsl == other.UseSsl;
                result = result && Status == other.Status;
                result = result && string.Equals(DisplayFullPath, other.DisplayFullPath, StringComparison.OrdinalIgnoreCase);
                result = result && CanBeCleaned == other.CanBeCleaned;
                result = result && CanBeRead == other.CanBeRead;
                result = result && CanBeTransfered == other.CanBeTransfered;
                result = result && CanBeWritten == other.CanBeWritten;
                result = result && CanTestConnection == other.CanTestConnection;
                result = result && ShowOverwriteWarning == other.ShowOverwriteWarning;
                result = result && ManualEntry == other.ManualEntry;
                result = result && EmailRecipientMode == other.EmailRecipientMode;
                result = result && PasswordIsSet == other.PasswordIsSet;
            }

            return result;
        }

        /// <summary>
        /// A null argument gives false and the same instance gives true. A different runtime type
        /// also gives false, so an instance of a derived class never equals a plain
        /// LantavoMailboxInfo. No base comparison is called; the member list below is the whole
        /// test, including DisplayName and UserSid.
        /// </summary>
        public override bool ContentEquals(LantavoMailboxInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // The leading true only lines up the chain of conditions; evaluation stops at the
            // first member that differs.
            return true
                   && MailboxTypeId == other.MailboxTypeId
                   && IsLocal == other.IsLocal
                   && string.Equals(SenderEmailAddress, other.SenderEmailAddress, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Password, other.Password, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Url, other.Url, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Unc, other.Unc, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Server, other.Server, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(RecipientEmailAddress, other.RecipientEmailAddress, StringComparison.OrdinalIgnoreCase)
                   && Port == other.Port
                   && DisplayName == other.DisplayName
                   && MailboxFolderId == other.MailboxFolderId
                   && MailboxLogo == other.MailboxLogo
                   && Group == other.Group
                   && NamingSchema == other.NamingSchema
                   && NamingSchemaCounter == other.NamingSchemaCounter
                   && DefaultScanTargetFolder == other.DefaultScanTargetFolder
                   && RootFolder == other.RootFolder
                   && UseSsl == other.UseSsl
                   && string.Equals(UserSid, other.UserSid, StringComparison.OrdinalIgnoreCase)
                   && Status == other.Status
                   && string.Equals(DisplayFullPath, other.DisplayFullPath, StringComparison.OrdinalIgnoreCase)
                   && CanBeCleaned == other.CanBeCleaned
                   && CanBeRead == other.CanBeRead
                   && CanBeTransfered == other.CanBeTransfered
                   && CanBeWritten == other.CanBeWritten
                   && CanTestConnection == other.CanTestConnection
                   && ShowOverwriteWarning == other.ShowOverwriteWarning
                   && ManualEntry == other.ManualEntry
                   && EmailRecipientMode == other.EmailRecipientMode
                   && PasswordIsSet == other.PasswordIsSet;
        }

        /// <summary>
        /// This passes ignorePassword as false, so the override always copies the password along
        /// with everything else.
        /// </summary>
        public override bool CopyContentFrom(LantavoMailboxInfo sourceEntry, bool ignoreId)
        {
            return CopyContentFrom(sourceEntry, ignoreId, false);
        }

        /// <summary>
        /// Members are copied only when CopyContentFromBase succeeds and a source is given. The
        /// base result is returned unchanged, so the caller can tell whether anything was copied.
        /// </summary>
        public bool CopyContentFrom(LantavoMailboxInfo sourceEntry, bool ignoreId, bool ignorePassword)
        {
            bool result = CopyContentFromBase(sourceEntry, ignoreId);

            // LocalizationKey, LocalCallbackAddress, CloudServicesProxyAddress, LastValidState and
            // DirectAuthorizationCompletedCallbackUrl are not assigned below and keep this
            // instance's values.
            if (result && sourceEntry != null)
            {
                MailboxTypeId = sourceEntry.MailboxTypeId;
                IsLocal = sourceEntry.IsLocal;
                SenderEmailAddress = sourceEntry.SenderEmailAddress;
                UserName = sourceEntry.UserName;

                // When ignorePassword is true, this instance keeps its own EncryptedPassword, but
                // PasswordIsSet is still taken from the source further down.
                if (!ignorePassword)
                {
                    Password = sourceEntry.Password;
                }
                
                Url = sourceEntry.Url;
                Unc = sourceEntry.Unc;
                Server = sourceEntry.Server;
                Port = sourceEntry.Port;
                MailboxFolderId = sourceEntry.MailboxFolderId;
                MailboxLogo = sourceEntry.MailboxLogo;
                Group = sourceEntry.Group;
                NamingSchema = sourceEntry.NamingSchema;
                NamingSchemaCounter = sourceEntry.NamingSchemaCounter;
                DefaultScanTargetFolder = sourceEntry.DefaultScanTargetFolder;
                RecipientEmailAddress = sourceEntry.RecipientEmailAddress;
                RootFolder = sourceEntry.RootFolder;
                UseSsl = sourceEntry.UseSsl;
                Status = sourceEntry.Status;
                TagType = sourceEntry.TagType;
                // The path is rebuilt from this instance's DisplayName as it stands after
                // CopyContentFromBase, not taken from the source's DisplayFullPath.
                DisplayFullPath = "\\" + "Mailbox" + "\\" + DisplayName;
                CanBeCleaned = sourceEntry.CanBeCleaned;
                CanBeRead = sourceEntry.CanBeRead;
                CanBeTransfered = sourceEntry.CanBeTransfered;
                CanBeWritten = sourceEntry.CanBeWritten;
                CanTestConnection = sourceEntry.CanTestConnection;
                ShowOverwriteWarning = sourceEntry.ShowOverwriteWarning;
                ManualEntry = sourceEntry.ManualEntry;
                EmailRecipientMode = sourceEntry.EmailRecipientMode;
                PasswordIsSet = sourceEntry.PasswordIsSet;
            }

            return result;
        }

        /// <summary>
        /// For a local mailbox the result is the folder path under DisplayName; for a remote one it
        /// is the folder path alone. For example, local "USB" with folder "Scans" gives "USB\Scans"
        /// on Windows, and remote with no folder gives "".
        /// </summary>
        public string ScanTargetFolder()
        {
            string scanTargetFolder;

            if (IsLocal)
            {
                // Path.Combine returns the second argument alone when it is rooted, so a rooted
                // FullPath drops DisplayName.
                scanTargetFolder = DefaultScanTargetFolder == null
                    ? DisplayName
                    : Path.Combine(DisplayName, DefaultScanTargetFolder.FullPath);
            }
            else
            {
                scanTargetFolder = DefaultScanTargetFolder == null
                    ? string.Empty
                    : DefaultScanTargetFolder.FullPath;
            }

            return scanTargetFolder;
        }

        /// <summary>
        /// Returns a pair: Item1 is the schema with its placeholder run replaced by the zero-padded
        /// counter, and Item2 is the widened schema, or an empty string if no widening was needed.
        /// A null schema throws.
        /// </summary>
        public static Tuple<string, string> ExpandNamingSchema(string currentSchema, int counter)
        {
            if (currentSchema == null)
            {
                throw new ArgumentNullException(nameof(currentSchema));
            }

            // The current UI culture governs both the digit count and the formatting of the
            // counter; only the placeholder string uses the invariant culture.
            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;

            string placeholder = NumberPlaceholderChar.ToString(CultureInfo.InvariantCulture);
            if (currentSchema.Contains(placeholder))
            {
                bool expanded = false;

                // The run spans from the first to the last placeholder, including any other
                // characters between them. For example, "a#b#" gives first 1, last 3 and count 3,
                // so counter 5 yields "a005".
                int firstIndex = currentSchema.IndexOf(NumberPlaceholderChar);
                int lastIndex = currentSchema.LastIndexOf(NumberPlaceholderChar);

                int count = lastIndex - firstIndex + 1;
                // For a negative counter the length includes the minus sign, so -5 counts as 2
                // digits.
                int counterDigits = counter.ToString(cultureInfo).Length;


                // Widens the run when the counter has more digits than there are placeholders. For
                // example, "scan##" with counter 123 inserts 1 and gives "scan###", expanded as
                // "scan123".
                if (counterDigits > count)
                {
                    for (int i = 0; i < counterDigits - count; i++)
                    {
                        // Each insert at firstIndex pushes the run to the right, so firstIndex
                        // still marks its start. That is why only lastIndex is looked up again
                        // afterwards.
                        currentSchema = currentSchema.Insert(firstIndex, placeholder);
                    }

                    lastIndex = currentSchema.LastIndexOf(NumberPlaceholderChar);
                    count = lastIndex - firstIndex + 1;
                    expanded = true;
                }

                // The "D" format pads the counter with leading zeros to count digits. For example,
                // "scan####" with counter 7 uses "D4" and gives "scan0007", with Item2 empty
                // because no widening happened.
                return new Tuple<string, string>(string.Format(cultureInfo,"{0}{1}{2}",
                    currentSchema.Substring(0, firstIndex),
                    counter.ToString("D" + count.ToString(cultureInfo), cultureInfo),
                    currentSchema.Substring(lastIndex + 1)), expanded ? currentSchema : string.Empty);
            }

            // Without a placeholder, Item1 is the unchanged schema, so every counter value
            // produces the same name.
            LantavoTracer.TraceInfo("The naming schema doesn't contain the placeholder character \"{0}\". Expanding naming schema isn't possible", placeholder);
            return new Tuple<string, string>(currentSchema, string.Empty);
        }

        /// <summary>
        /// Any schema containing at least one placeholder is returned as is, even one with a single
        /// '#'. Otherwise four are appended, so "report" becomes "report-####" and "" becomes
        /// "-####". A null schema throws.
        /// </summary>
        public static string CheckOrCreateValidNamingSchema(string namingSchema)
        {
            if (namingSchema == null)
            {
                throw new ArgumentNullException(nameof(namingSchema));
            }

            string placeholder = NumberPlaceholderChar.ToString(CultureInfo.InvariantCulture);
            if (namingSchema.Contains(placeholder))
            {
                return namingSchema;
            }

            return namingSchema + "-" + placeholder + placeholder + placeholder + placeholder;
        }

        /// <summary>
        /// The key is a digit followed by the display name: "1" for removable storage devices and
        /// "2" for everything else. For example, "USB" gives "1USB" and "Archive" gives "2Archive",
        /// so an ordinal string sort lists devices first. A null DisplayName leaves only the digit.
        /// </summary>
        public static string CreateSortKey(LantavoMailboxInfo mailbox)
        {
            if (mailbox == null)
            {
                throw new ArgumentNullException(nameof(mailbox));
            }

            return (mailbox.MailboxTypeId == LantavoMailboxInfo.RemovableStorageDeviceMailboxTypeId ? 1 : 2) + (mailbox?.DisplayName ?? string.Empty);
        }

        /// <summary>
        /// DisplayFullPath is not a data member, so it is derived again once DisplayName has been
        /// read.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            //not persisted
            DisplayFullPath = CreateDisplayFullPath();
        }

        /// <summary>
        /// A null DisplayName concatenates as empty and gives "\Mailbox\".
        /// </summary>
        private string CreateDisplayFullPath()
        {
            return "\\" + "Mailbox" + "\\" + DisplayName;
        }

        /// <summary>
        /// This runs before any member is read, so these values act as defaults: the data
        /// overwrites the ones it contains, and the rest, such as optional members missing from
        /// older data, keep these values instead of the zero defaults of an object created without
        /// constructors.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            CanBeCleaned = true;
            CanBeRead = true;
            CanBeTransfered = true;
            CanBeWritten = true;
            CanTestConnection = true;
            ShowOverwriteWarning = true;
            ManualEntry = false;
        }
    }
}
