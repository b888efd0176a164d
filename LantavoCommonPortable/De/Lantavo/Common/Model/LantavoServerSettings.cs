/*
 * Defines server settings and status records that the client reads, edits and sends back. Many
 * setting groups derive from LantavoNotifyingSetting: their properties write through SetField,
 * which raises PropertyChanged only for a changed value. Each derived group has a Merge that
 * copies another instance's values into this one through those setters. LantavoSystemSetting owns
 * seven such groups and merges them part by part without replacing them. Classes that hold a
 * password or card key encrypt it with an ILantavoMasterSecretEncryptionProvider into cipher,
 * public key, salt and nonce.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the server settings the client shows and edits; tells of changes per property.
    /// </summary>
    [DataContract]
    public abstract class LantavoNotifyingSetting : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns true only when the value was stored. When the values are equal by
        /// EqualityComparer&lt;TValue&gt;.Default, nothing is written and no event is raised.
        /// CallerMemberName fills in the calling property's name, so QueueSize's setter raises
        /// PropertyChanged with "QueueSize" without naming it.
        /// </summary>
        protected bool SetField<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Protected, so derived classes can also announce properties that are not set through
        /// SetField.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// How long jobs stay in the history and how they leave it.
    /// </summary>
    [DataContract]
    public class LantavoHistoryQueueSetting : LantavoNotifyingSetting
    {
        /// <summary>
        /// The default of 100 applies to instances built through the constructor.
        /// </summary>
        private int _queueSize = 100;
        private bool _secureFileShredding;
        private bool _foreignJobsAnonymizing;

        [DataMember] public int QueueSize { get => _queueSize; set => SetField(ref _queueSize, value); }
        [DataMember] public bool SecureFileShredding { get => _secureFileShredding; set => SetField(ref _secureFileShredding, value); }
        [DataMember] public bool ForeignJobsAnonymizing { get => _foreignJobsAnonymizing; set => SetField(ref _foreignJobsAnonymizing, value); }

        /// <summary>
        /// Copies the three values through their setters, so only the ones that differ raise
        /// PropertyChanged; a null source changes nothing. The other Merge methods of the notifying
        /// groups below work the same way.
        /// </summary>
        public void Merge(LantavoHistoryQueueSetting other)
        {
            if (other == null) return;
            QueueSize = other.QueueSize;
            SecureFileShredding = other.SecureFileShredding;
            ForeignJobsAnonymizing = other.ForeignJobsAnonymizing;
        }
    }

    /// <summary>
    /// Which files the server takes and whether it detects colour in them.
    /// </summary>
    [DataContract]
    public class LantavoServerFileFormatSetting : LantavoNotifyingSetting
    {
        private bool _detectColor = true;
        /// <summary>
        /// Starts as an empty string rather than null, and DetectColor starts as true. Merge can
        /// still set null when the other setting holds null.
        /// </summary>
        private string _excludedFileExtensions = string.Empty;

        [DataMember] public bool DetectColor { get => _detectColor; set => SetField(ref _detectColor, value); }

        /// <summary>Extensions separated by semicolons, e.g. ".exe;.dll".</summary>
        [DataMember] public string ExcludedFileExtensions { get => _excludedFileExtensions; set => SetField(ref _excludedFileExtensions, value); }

        public void Merge(LantavoServerFileFormatSetting other)
        {
            if (other == null) return;
            DetectColor = other.DetectColor;
            ExcludedFileExtensions = other.ExcludedFileExtensions;
        }
    }

    /// <summary>
    /// Leading and trailing lengths and the image length limit of the host printer.
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterSetting : LantavoNotifyingSetting
    {
        private double _masterLeadPrint;
        private double _masterTrailPrint;
        private double _masterLeadCopy;
        private double _masterTrailCopy;
        private double _maximumImageLength;
        private LantavoMaximumImageLengthBehavior _maximumImageLengthBehavior;

        [DataMember] public double MasterLeadPrint { get => _masterLeadPrint; set => SetField(ref _masterLeadPrint, value); }
        [DataMember] public double MasterTrailPrint { get => _masterTrailPrint; set => SetField(ref _masterTrailPrint, value); }
        [DataMember] public double MasterLeadCopy { get => _masterLeadCopy; set => SetField(ref _masterLeadCopy, value); }
        [DataMember] public double MasterTrailCopy { get => _masterTrailCopy; set => SetField(ref _masterTrailCopy, value); }

        /// <summary>Zero or less: no limit.</summary>
        [DataMember] public double MaximumImageLength { get => _maximumImageLength; set => SetField(ref _maximumImageLength, value); }
        [DataMember] public LantavoMaximumImageLengthBehavior MaximumImageLengthBehavior { get => _maximumImageLengthBehavior; set => SetField(ref _maximumImageLengthBehavior, value); }

        public void Merge(LantavoHostPrinterSetting other)
        {
            if (other == null) return;
            MasterLeadPrint = other.MasterLeadPrint;
            MasterTrailPrint = other.MasterTrailPrint;
            MasterLeadCopy = other.MasterLeadCopy;
            MasterTrailCopy = other.MasterTrailCopy;
            MaximumImageLength = other.MaximumImageLength;
            MaximumImageLengthBehavior = other.MaximumImageLengthBehavior;
        }
    }

    /// <summary>
    /// How the server lays out print sets on the roll.
    /// </summary>
    [DataContract]
    public class LantavoWorkflowSetting : LantavoNotifyingSetting
    {
        private double _rollWidthTolerance;
        private double _separatorSheetHeight;
        private LantavoSeparatorSheetHeightMode _separatorSheetHeightMode;

        [DataMember] public double RollWidthTolerance { get => _rollWidthTolerance; set => SetField(ref _rollWidthTolerance, value); }
        [DataMember] public double SeparatorSheetHeight { get => _separatorSheetHeight; set => SetField(ref _separatorSheetHeight, value); }
        [DataMember] public LantavoSeparatorSheetHeightMode SeparatorSheetHeightMode { get => _separatorSheetHeightMode; set => SetField(ref _separatorSheetHeightMode, value); }

        public void Merge(LantavoWorkflowSetting other)
        {
            if (other == null) return;
            RollWidthTolerance = other.RollWidthTolerance;
            SeparatorSheetHeight = other.SeparatorSheetHeight;
            SeparatorSheetHeightMode = other.SeparatorSheetHeightMode;
        }
    }

    /// <summary>
    /// The scanner the server uses and how it scans; also what the scan service is told.
    /// </summary>
    [DataContract]
    public class LantavoScannerSetting : LantavoNotifyingSetting
    {
        private int _currentScannerId;
        private bool _startButtonEnabled;
        private LantavoScanSpeed _scanSpeed;
        private string _currentScannerSerialNumber;
        private string _currentScannerFirmwareVersion;
        private LantavoCutMode _cutMode;

        [DataMember] public int CurrentScannerId { get => _currentScannerId; set => SetField(ref _currentScannerId, value); }
        [DataMember] public bool StartButtonEnabled { get => _startButtonEnabled; set => SetField(ref _startButtonEnabled, value); }
        [DataMember] public LantavoScanSpeed ScanSpeed { get => _scanSpeed; set => SetField(ref _scanSpeed, value); }
        [DataMember] public string CurrentScannerSerialNumber { get => _currentScannerSerialNumber; set => SetField(ref _currentScannerSerialNumber, value); }
        [DataMember] public string CurrentScannerFirmwareVersion { get => _currentScannerFirmwareVersion; set => SetField(ref _currentScannerFirmwareVersion, value); }
        [DataMember] public LantavoCutMode CutMode { get => _cutMode; set => SetField(ref _cutMode, value); }

        /// <summary>
        /// Also copies the serial number and firmware version, so they follow the other setting
        /// even when it holds null.
        /// </summary>
        public void Merge(LantavoScannerSetting other)
        {
            if (other == null) return;
            CurrentScannerId = other.CurrentScannerId;
            StartButtonEnabled = other.StartButtonEnabled;
            ScanSpeed = other.ScanSpeed;
            CurrentScannerSerialNumber = other.CurrentScannerSerialNumber;
            CurrentScannerFirmwareVersion = other.CurrentScannerFirmwareVersion;
            CutMode = other.CutMode;
        }
    }

    /// <summary>
    /// The card reader: how cards are written and their keys. The keys travel encrypted, each with
    /// the public key, salt and nonce it was encrypted with.
    /// </summary>
    [DataContract]
    public class LantavoCardReaderSetting : LantavoNotifyingSetting
    {
        /// <summary>
        /// Nullable, so a setting can carry no key mode at all. SetField treats null like any other
        /// value, so a change from null to a mode raises PropertyChanged.
        /// </summary>
        private LantavoCardKeyMode? _cardKeyMode;

        [DataMember] public LantavoCardKeyMode? CardKeyMode { get => _cardKeyMode; set => SetField(ref _cardKeyMode, value); }
        /// <summary>
        /// The key properties are plain auto-properties outside SetField, so changing them raises
        /// no PropertyChanged.
        /// </summary>
        [DataMember] public string CardKeyA { get; set; }
        [DataMember] public string CardKeyB { get; set; }
        [DataMember] public string CardKeyAEncrypted { get; set; }
        [DataMember] public string CardKeyAPublicKey { get; set; }
        [DataMember] public byte[] CardKeyASalt { get; set; }
        [DataMember] public byte[] CardKeyANonce { get; set; }
        [DataMember] public string CardKeyBEncrypted { get; set; }
        [DataMember] public string CardKeyBPublicKey { get; set; }
        [DataMember] public byte[] CardKeyBSalt { get; set; }
        [DataMember] public byte[] CardKeyBNonce { get; set; }

        /// <summary>
        /// Encrypts the plain keys that are set; the plain keys stay for the caller to clear.
        /// </summary>
        public void SetEncryptedPassword(ILantavoMasterSecretEncryptionProvider encryptionProvider)
        {
            // The provider is checked first, so a null provider throws even when neither key is
            // set.
            if (encryptionProvider == null) throw new ArgumentNullException(nameof(encryptionProvider));
            // Each key is handled on its own. Only a key that is not null replaces its encrypted
            // value, public key, salt and nonce; an unset key keeps the encrypted fields it had.
            if (CardKeyA != null)
            {
                var encrypted = encryptionProvider.Encrypt(CardKeyA);
                CardKeyAEncrypted = encrypted.cipher;
                CardKeyAPublicKey = encrypted.publicKey;
                CardKeyASalt = encrypted.salt;
                // The provider's iv is stored as the nonce.
                CardKeyANonce = encrypted.iv;
            }
            if (CardKeyB != null)
            {
                var encrypted = encryptionProvider.Encrypt(CardKeyB);
                CardKeyBEncrypted = encrypted.cipher;
                CardKeyBPublicKey = encrypted.publicKey;
                CardKeyBSalt = encrypted.salt;
                CardKeyBNonce = encrypted.iv;
            }
        }

        /// <summary>
        /// Takes over the plain keys as well as the encrypted ones with their parameters. The salt
        /// and nonce arrays are assigned, not copied, so both settings then refer to the same
        /// arrays. Only CardKeyMode raises PropertyChanged here.
        /// </summary>
        public void Merge(LantavoCardReaderSetting other)
        {
            if (other == null) return;
            CardKeyMode = other.CardKeyMode;
            CardKeyA = other.CardKeyA;
            CardKeyB = other.CardKeyB;
            CardKeyAEncrypted = other.CardKeyAEncrypted;
            CardKeyAPublicKey = other.CardKeyAPublicKey;
            CardKeyASalt = other.CardKeyASalt;
            CardKeyANonce = other.CardKeyANonce;
            CardKeyBEncrypted = other.CardKeyBEncrypted;
            CardKeyBPublicKey = other.CardKeyBPublicKey;
            CardKeyBSalt = other.CardKeyBSalt;
            CardKeyBNonce = other.CardKeyBNonce;
        }
    }

    /// <summary>
    /// The server settings an administrator changes.
    /// </summary>
    [DataContract]
    public class LantavoSystemSetting : LantavoNotifyingSetting
    {
        private string _serverName;
        private string _language;

        /// <summary>
        /// Creates all seven parts, so none is null after construction. Their setters are private,
        /// so only this constructor and OnDeserializing assign them.
        /// </summary>
        public LantavoSystemSetting()
        {
            HistoryQueueSetting = new LantavoHistoryQueueSetting();
            FileFormatSetting = new LantavoServerFileFormatSetting();
            HostPrinterSetting = new LantavoHostPrinterSetting();
            WorkflowSetting = new LantavoWorkflowSetting();
            ScannerSetting = new LantavoScannerSetting();
            CardReaderSetting = new LantavoCardReaderSetting();
            SmtpSetting = new LantavoSmtpSetting();
        }

        [DataMember] public string ServerName { get => _serverName; set => SetField(ref _serverName, value); }
        [DataMember] public string Language { get => _language; set => SetField(ref _language, value); }
        [DataMember] public LantavoHistoryQueueSetting HistoryQueueSetting { get; private set; }
        [DataMember] public LantavoServerFileFormatSetting FileFormatSetting { get; private set; }
        [DataMember] public LantavoHostPrinterSetting HostPrinterSetting { get; private set; }
        [DataMember] public LantavoWorkflowSetting WorkflowSetting { get; private set; }
        [DataMember] public LantavoScannerSetting ScannerSetting { get; private set; }
        [DataMember] public LantavoCardReaderSetting CardReaderSetting { get; private set; }
        [DataMember] public LantavoSmtpSetting SmtpSetting { get; private set; }

        /// <summary>
        /// Takes over the values of the other setting, keeping this instance and its parts, so
        /// bindings to them stay valid.
        /// </summary>
        public void Merge(LantavoSystemSetting other)
        {
            // Ignores null and the instance itself.
            if (other == null || ReferenceEquals(other, this)) return;
            ServerName = other.ServerName;
            Language = other.Language;
            // Each part merges into its existing instance, so PropertyChanged comes from the part
            // whose value changed, not from this setting. This setting raises the event only for
            // ServerName and Language.
            HistoryQueueSetting.Merge(other.HistoryQueueSetting);
            FileFormatSetting.Merge(other.FileFormatSetting);
            HostPrinterSetting.Merge(other.HostPrinterSetting);
            WorkflowSetting.Merge(other.WorkflowSetting);
            ScannerSetting.Merge(other.ScannerSetting);
            CardReaderSetting.Merge(other.CardReaderSetting);
            SmtpSetting.Merge(other.SmtpSetting);
        }

        /// <summary>
        /// Serializers such as DataContractSerializer create the object without running its
        /// constructor. This callback runs before the members are read and creates the parts, so a
        /// part missing from the data stays a fresh default instance instead of null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            HistoryQueueSetting = new LantavoHistoryQueueSetting();
            FileFormatSetting = new LantavoServerFileFormatSetting();
            HostPrinterSetting = new LantavoHostPrinterSetting();
            WorkflowSetting = new LantavoWorkflowSetting();
            ScannerSetting = new LantavoScannerSetting();
            CardReaderSetting = new LantavoCardReaderSetting();
            SmtpSetting = new LantavoSmtpSetting();
        }
    }

    /// <summary>
    /// Server values that only change with a new installation.
    /// </summary>
    [DataContract]
    public class LantavoSystemSettingStatic : LantavoNotifyingSetting
    {
        private string _serverVersion;
        private string _serialNumber;
        private string _machineName;
        private LantavoServerType _serverType;

        [DataMember] public string ServerVersion { get => _serverVersion; set => SetField(ref _serverVersion, value); }
        [DataMember] public string SerialNumber { get => _serialNumber; set => SetField(ref _serialNumber, value); }
        [DataMember] public string MachineName { get => _machineName; set => SetField(ref _machineName, value); }
        [DataMember] public LantavoServerType ServerType { get => _serverType; set => SetField(ref _serverType, value); }

        /// <summary>
        /// Merged like the setting groups, so only values that differ raise PropertyChanged.
        /// </summary>
        public void Merge(LantavoSystemSettingStatic other)
        {
            if (other == null) return;
            ServerVersion = other.ServerVersion;
            SerialNumber = other.SerialNumber;
            MachineName = other.MachineName;
            ServerType = other.ServerType;
        }
    }

    [DataContract]
    public class LantavoTimeSetting
    {
        [DataMember] public DateTime ServerTime { get; set; }
        [DataMember] public string TimeZoneId { get; set; }
        /// <summary>
        /// The empty list comes from the initializer, which runs only when the object is built
        /// through its constructor.
        /// </summary>
        [DataMember] public List<string> AvailableTimeZoneIds { get; set; } = new List<string>();
    }

    [DataContract]
    public class LantavoNetworkSetting
    {
        [DataMember] public string HostName { get; set; }
        [DataMember] public bool UseDhcp { get; set; }
        [DataMember] public string IpAddress { get; set; }
        [DataMember] public string SubnetMask { get; set; }
        [DataMember] public string Gateway { get; set; }
        /// <summary>
        /// Same as the time zone list: the initializer runs only through the constructor.
        /// </summary>
        [DataMember] public List<string> DnsServers { get; set; } = new List<string>();
    }

    /// <summary>
    /// The mail server the server sends notifications over.
    /// </summary>
    [DataContract]
    public class LantavoSmtpSetting : LantavoNotifyingSetting
    {
        private string _serverName;
        /// <summary>
        /// Defaults to 25, the standard SMTP port.
        /// </summary>
        private int _port = 25;
        private string _senderAddress;
        private string _userName;
        private LantavoSslUsage _sslUsage;

        [DataMember] public string ServerName { get => _serverName; set => SetField(ref _serverName, value); }
        [DataMember] public int Port { get => _port; set => SetField(ref _port, value); }
        [DataMember] public string SenderAddress { get => _senderAddress; set => SetField(ref _senderAddress, value); }
        [DataMember] public string UserName { get => _userName; set => SetField(ref _userName, value); }
        [DataMember] public LantavoSslUsage SslUsage { get => _sslUsage; set => SetField(ref _sslUsage, value); }
        /// <summary>
        /// The password fields are plain auto-properties and raise no PropertyChanged.
        /// </summary>
        [DataMember] public string Password { get; set; }
        [DataMember] public string PasswordEncrypted { get; set; }
        [DataMember] public string PasswordPublicKey { get; set; }
        [DataMember] public byte[] PasswordSalt { get; set; }
        [DataMember] public byte[] PasswordNonce { get; set; }

        /// <summary>
        /// Encrypts the plain password, which is then removed.
        /// </summary>
        public void SetEncryptedPassword(ILantavoMasterSecretEncryptionProvider encryptionProvider)
        {
            if (encryptionProvider == null) throw new ArgumentNullException(nameof(encryptionProvider));
            // A null password leaves the encrypted fields as they are, so an earlier encrypted
            // password stays when no new plain one is set.
            if (Password == null) return;
            var encrypted = encryptionProvider.Encrypt(Password);
            PasswordEncrypted = encrypted.cipher;
            PasswordPublicKey = encrypted.publicKey;
            PasswordSalt = encrypted.salt;
            PasswordNonce = encrypted.iv;
            // Because the plain text is cleared last, an Encrypt call that throws leaves Password
            // in place and the encrypted fields unchanged.
            Password = null;
        }

        /// <summary>
        /// Takes over the encrypted password and its parameters but not Password, so a plain
        /// password held here is kept.
        /// </summary>
        public void Merge(LantavoSmtpSetting other)
        {
            if (other == null) return;
            ServerName = other.ServerName;
            Port = other.Port;
            SenderAddress = other.SenderAddress;
            UserName = other.UserName;
            SslUsage = other.SslUsage;
            PasswordEncrypted = other.PasswordEncrypted;
            PasswordPublicKey = other.PasswordPublicKey;
            PasswordSalt = other.PasswordSalt;
            PasswordNonce = other.PasswordNonce;
        }
    }

    /// <summary>
    /// The licence data of the server as the server reports it.
    /// </summary>
    [DataContract]
    public class LantavoKeyCodeData
    {
        /// <summary>
        /// Starts with an empty feature list, so Merge can compare it right away.
        /// </summary>
        public LantavoKeyCodeData()
        {
            Features = new List<string>();
        }

        [DataMember] public string KeyCode { get; set; }
        [DataMember] public bool IsValid { get; set; }
        [DataMember] public DateTime? ExpirationDate { get; set; }
        [DataMember] public List<string> Features { get; set; }

        /// <summary>Raised by Merge when the licence data changed.</summary>
        public event EventHandler ObjectChanged;

        /// <summary>
        /// Takes over the other data and tells of it when anything changed.
        /// </summary>
        public void Merge(LantavoKeyCodeData other)
        {
            // Ignores null and the instance itself.
            if (other == null || ReferenceEquals(other, this)) return;
            // Decides whether anything differs before copying. Features are compared in order, so
            // ["A","B"] against ["B","A"] counts as a change. A null list on the other side counts
            // as empty.
            var changed = KeyCode != other.KeyCode || IsValid != other.IsValid || ExpirationDate != other.ExpirationDate
                          || !Features.SequenceEqual(other.Features ?? new List<string>());
            KeyCode = other.KeyCode;
            IsValid = other.IsValid;
            ExpirationDate = other.ExpirationDate;
            // Copies the list with ToList, so later changes to the other instance's list do not
            // reach this one. A null list becomes an empty one.
            Features = (other.Features ?? new List<string>()).ToList();
            if (changed)
            {
                // Raised after all values are written, so handlers read the new data. It is not
                // raised when every value was equal.
                ObjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Account used to join or leave a domain; the password travels encrypted.
    /// </summary>
    [DataContract]
    public class LantavoSecureUserSetting
    {
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string PasswordEncrypted { get; set; }
        [DataMember] public string PasswordPublicKey { get; set; }
        [DataMember] public byte[] PasswordSalt { get; set; }
        [DataMember] public byte[] PasswordNonce { get; set; }

        /// <summary>
        /// Encrypts the plain password, which is then removed.
        /// </summary>
        public void EncryptPassword(ILantavoMasterSecretEncryptionProvider encryptionProvider)
        {
            // Same steps as the SMTP password: the provider is checked first, a null password
            // leaves the encrypted fields unchanged, and the plain text is cleared only after
            // encrypting.
            if (encryptionProvider == null) throw new ArgumentNullException(nameof(encryptionProvider));
            if (Password == null) return;
            var encrypted = encryptionProvider.Encrypt(Password);
            PasswordEncrypted = encrypted.cipher;
            PasswordPublicKey = encrypted.publicKey;
            PasswordSalt = encrypted.salt;
            PasswordNonce = encrypted.iv;
            Password = null;
        }
    }

    /// <summary>
    /// State of one of the job queues.
    /// </summary>
    [DataContract]
    public class LantavoJobQueueStatus : LantavoNotifyingSetting
    {
        private int _jobCount;
        private long _usedBytes;
        private long _quotaBytes;
        private bool _queueOverQuota;

        [DataMember] public int JobCount { get => _jobCount; set => SetField(ref _jobCount, value); }
        [DataMember] public long UsedBytes { get => _usedBytes; set => SetField(ref _usedBytes, value); }
        [DataMember] public long QuotaBytes { get => _quotaBytes; set => SetField(ref _quotaBytes, value); }
        [DataMember] public bool QueueOverQuota { get => _queueOverQuota; set => SetField(ref _queueOverQuota, value); }

        /// <summary>
        /// Merged through the setters, so PropertyChanged reports only the counts and sizes that
        /// changed.
        /// </summary>
        public void Merge(LantavoJobQueueStatus other)
        {
            if (other == null) return;
            JobCount = other.JobCount;
            UsedBytes = other.UsedBytes;
            QuotaBytes = other.QuotaBytes;
            QueueOverQuota = other.QueueOverQuota;
        }
    }

    /// <summary>
    /// Which template a new job item starts from.
    /// </summary>
    [DataContract]
    public class LantavoTemplateRequestOption
    {
        [DataMember] public LantavoTemplateType RequestedTemplateType { get; set; }
        [DataMember] public Guid TemplateId { get; set; }
        [DataMember] public LantavoJobTypes JobType { get; set; }
        [DataMember] public bool CreateWorkingTemplate { get; set; }
    }

    /// <summary>
    /// The settings a tile preview is rendered with. The job file stays on the client.
    /// </summary>
    [DataContract]
    public class LantavoTilePreviewFilterContainer
    {
        /// <summary>
        /// Marked for Json.NET, which creates the object through this constructor when
        /// deserializing. Other code uses the public constructor.
        /// </summary>
        [JsonConstructor]
        private LantavoTilePreviewFilterContainer()
        {
        }

        public LantavoTilePreviewFilterContainer(LantavoPrintQualitySetting printQualitySetting, LantavoScanQualitySetting scanQualitySetting, string scannerIcc,
            LantavoStampSetting stampSetting, LantavoHpglSetting hpglSetting, LantavoPsSetting psSetting, double scalingFactor, LantavoRotation rotation,
            LantavoMillimeterRectangle rectangle, LantavoColorMode colorMode, LantavoJobFile jobFile)
        {
            // Only jobFile is checked for null; the settings, the ICC name and the rectangle may
            // be null.
            JobFile = jobFile ?? throw new ArgumentNullException(nameof(jobFile));
            PrintQualitySetting = printQualitySetting;
            ScanQualitySetting = scanQualitySetting;
            ScannerIcc = scannerIcc;
            StampSetting = stampSetting;
            HpglSetting = hpglSetting;
            PsSetting = psSetting;
            ScalingFactor = scalingFactor;
            Rotation = rotation;
            Rectangle = rectangle;
            ColorMode = colorMode;
        }

        [DataMember] public LantavoPrintQualitySetting PrintQualitySetting { get; private set; }
        [DataMember] public LantavoScanQualitySetting ScanQualitySetting { get; private set; }
        [DataMember] public string ScannerIcc { get; private set; }
        [DataMember] public LantavoStampSetting StampSetting { get; private set; }
        [DataMember] public LantavoHpglSetting HpglSetting { get; private set; }
        [DataMember] public LantavoPsSetting PsSetting { get; private set; }
        [DataMember] public double ScalingFactor { get; private set; }
        [DataMember] public LantavoRotation Rotation { get; private set; }
        [DataMember] public LantavoMillimeterRectangle Rectangle { get; private set; }
        [DataMember] public LantavoColorMode ColorMode { get; private set; }

        /// <summary>
        /// Has no DataMember attribute, so data-contract serialization leaves the job file out.
        /// </summary>
        public LantavoJobFile JobFile { get; private set; }
    }

    /// <summary>
    /// An area of the program that is there from a minimal server version on.
    /// </summary>
    [DataContract]
    public class LantavoAvailableProperty
    {
        [DataMember] public bool Available { get; set; }
        [DataMember] public string MinimalVersion { get; set; }
    }

    /// <summary>
    /// How long the printer waits idle before it goes to a power state.
    /// </summary>
    [DataContract]
    public class LantavoIdleTimeEntry
    {
        [DataMember] public TimeSpan IdleTime { get; set; }
        [DataMember] public bool Enabled { get; set; }
    }
}

namespace De.Lantavo.Common
{
    /// <summary>
    /// The log-on data of a user or an accounting item; the password travels encrypted.
    /// </summary>
    [DataContract]
    public class LantavoCredential
    {
        [DataMember] public string Identifier { get; set; }

        /// <summary>The identifier as the server should read it when it does not come from the user.</summary>
        [DataMember] public string IdentifierHint { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string PasswordEncrypted { get; set; }
        [DataMember] public string PasswordPublicKey { get; set; }
        [DataMember] public byte[] PasswordSalt { get; set; }
        [DataMember] public byte[] PasswordNonce { get; set; }

        /// <summary>An identifier is needed; the password may be empty.</summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(Identifier);

        /// <summary>
        /// Encrypts the plain password, which is then removed.
        /// </summary>
        public void SetEncryptedPassword(ILantavoMasterSecretEncryptionProvider encryptionProvider)
        {
            // Works like the SMTP password: a null provider throws first, a null password returns
            // with the encrypted fields unchanged, and Password is cleared only after a successful
            // Encrypt.
            if (encryptionProvider == null) throw new ArgumentNullException(nameof(encryptionProvider));
            if (Password == null) return;
            var encrypted = encryptionProvider.Encrypt(Password);
            PasswordEncrypted = encrypted.cipher;
            PasswordPublicKey = encrypted.publicKey;
            PasswordSalt = encrypted.salt;
            PasswordNonce = encrypted.iv;
            Password = null;
        }
    }

    /// <summary>
    /// The domain the user accounting reads users from.
    /// </summary>
    [DataContract]
    public class LantavoDomainSetting
    {
        /// <summary>
        /// Creates both dictionaries, so the mapping methods always find a target. Their setters
        /// are private, so only this constructor and OnDeserializing assign them.
        /// </summary>
        public LantavoDomainSetting()
        {
            GroupToRoleDictionary = new Dictionary<string, string>();
            AttributeToPropertyDictionary = new Dictionary<string, string>();
        }

        /// <summary>A setting with the defaults.</summary>
        public static LantavoDomainSetting Create()
        {
            // The defaults are a polling interval of 60 and SslUsage Request; all other values
            // stay unset.
            return new LantavoDomainSetting { ServerPollingInterval = 60, SslUsage = LantavoSslUsage.Request };
        }

        [DataMember] public int ServerPollingInterval { get; set; }
        [DataMember] public string ServerName { get; set; }
        [DataMember] public string Container { get; set; }
        [DataMember] public bool AllowAuthenticateByCard { get; set; }
        [DataMember] public LantavoSslUsage SslUsage { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string PasswordEncrypted { get; set; }
        [DataMember] public string PasswordPublicKey { get; set; }
        [DataMember] public byte[] PasswordSalt { get; set; }
        [DataMember] public byte[] PasswordNonce { get; set; }
        [DataMember] public Dictionary<string, string> GroupToRoleDictionary { get; private set; }
        [DataMember] public Dictionary<string, string> AttributeToPropertyDictionary { get; private set; }

        public event EventHandler ObjectChanged;

        /// <summary>
        /// Public, so code that changes the setting raises ObjectChanged itself; the setters here
        /// do not raise it.
        /// </summary>
        public void OnObjectChanged() => ObjectChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Encrypts the plain password, which is then removed.
        /// </summary>
        public void EncryptPassword(ILantavoMasterSecretEncryptionProvider encryptionProvider)
        {
            if (encryptionProvider == null) throw new ArgumentNullException(nameof(encryptionProvider));
            if (Password == null) return;
            var encrypted = encryptionProvider.Encrypt(Password);
            PasswordEncrypted = encrypted.cipher;
            PasswordPublicKey = encrypted.publicKey;
            PasswordSalt = encrypted.salt;
            PasswordNonce = encrypted.iv;
            Password = null;
        }

        /// <summary>
        /// Takes over the other setting; without one, this setting gets the defaults.
        /// </summary>
        public void MergeOrInitialize(LantavoDomainSetting other)
        {
            // A null source is replaced by a setting with the defaults from Create.
            // ServerPollingInterval then becomes 60 and both mappings are emptied.
            other ??= Create();
            ServerPollingInterval = other.ServerPollingInterval;
            ServerName = other.ServerName;
            Container = other.Container;
            AllowAuthenticateByCard = other.AllowAuthenticateByCard;
            SslUsage = other.SslUsage;
            UserName = other.UserName;
            // Takes over the encrypted password and its parameters but not the plain Password.
            PasswordEncrypted = other.PasswordEncrypted;
            PasswordPublicKey = other.PasswordPublicKey;
            PasswordSalt = other.PasswordSalt;
            PasswordNonce = other.PasswordNonce;
            // The mappings are replaced in place, keeping this instance's dictionary objects. A
            // null mapping on the other side clears this one.
            MergeGroupToRoleDictionary(other.GroupToRoleDictionary ?? new Dictionary<string, string>());
            MergeAttributeToPropertyDictionary(other.AttributeToPropertyDictionary ?? new Dictionary<string, string>());
        }

        /// <summary>Replaces the mapping; true when it differed.</summary>
        public bool MergeGroupToRoleDictionary(IDictionary<string, string> dictionary) => ReplaceWith(GroupToRoleDictionary, dictionary);

        /// <summary>Replaces the mapping; true when it differed.</summary>
        public bool MergeAttributeToPropertyDictionary(IDictionary<string, string> dictionary) => ReplaceWith(AttributeToPropertyDictionary, dictionary);

        /// <summary>
        /// First decides whether anything differs: the counts differ, or a source key is missing
        /// from target or maps to another value. For example, target {A:1, B:2} and source {A:1,
        /// B:3} have equal counts but B differs, so target is cleared, refilled and true is
        /// returned. With equal content nothing is touched and the result is false.
        /// </summary>
        private static bool ReplaceWith(Dictionary<string, string> target, IDictionary<string, string> source)
        {
            // A null source throws; MergeOrInitialize passes an empty dictionary instead of null.
            if (source == null) throw new ArgumentNullException(nameof(source));
            var changed = target.Count != source.Count || source.Any(pair => !target.TryGetValue(pair.Key, out var value) || value != pair.Value);
            if (changed)
            {
                target.Clear();
                foreach (var pair in source)
                {
                    target[pair.Key] = pair.Value;
                }
            }
            return changed;
        }

        /// <summary>
        /// Serializers such as DataContractSerializer skip the constructor, so the dictionaries are
        /// created here before the data is read. A mapping absent from the data stays empty instead
        /// of null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            GroupToRoleDictionary = new Dictionary<string, string>();
            AttributeToPropertyDictionary = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// The user accounting settings as sent to and from the server. A null value leaves the
    /// server's value as it is.
    /// </summary>
    [DataContract]
    public class LantavoUserAccountingSetting
    {
        /// <summary>
        /// New instances start with empty dictionaries and an empty field restriction, while every
        /// nullable value stays null.
        /// </summary>
        public LantavoUserAccountingSetting()
        {
            DomainGroupToRoleDictionary = new Dictionary<string, string>();
            DomainAttributeToPropertyDictionary = new Dictionary<string, string>();
            FieldRestriction = new De.Lantavo.Common.Components.LantavoAccountingFieldRestrictionDictionary();
        }

        [DataMember] public bool? EnforceSecuredPrint { get; set; }
        [DataMember] public bool? ClearAccountingAfterSubmitPrint { get; set; }
        [DataMember] public bool? ClearAccountingAfterSubmitCopy { get; set; }
        [DataMember] public bool? ClearAccountingAfterSubmitScan { get; set; }
        [DataMember] public int? DomainServerPollingInterval { get; set; }
        [DataMember] public string DomainServerName { get; set; }
        [DataMember] public string DomainContainer { get; set; }
        [DataMember] public bool? DomainAllowAuthenticateByCard { get; set; }
        [DataMember] public LantavoSslUsage? DomainSslUsage { get; set; }
        [DataMember] public string DomainUserName { get; set; }
        [DataMember] public string DomainPassword { get; set; }
        [DataMember] public string DomainPasswordEncrypted { get; set; }
        [DataMember] public string DomainPasswordPublicKey { get; set; }
        [DataMember] public byte[] DomainPasswordSalt { get; set; }
        [DataMember] public byte[] DomainPasswordNonce { get; set; }
        [DataMember] public Dictionary<string, string> DomainGroupToRoleDictionary { get; set; }
        [DataMember] public bool DomainGroupToRoleDictionaryIsValid { get; set; }
        [DataMember] public Dictionary<string, string> DomainAttributeToPropertyDictionary { get; set; }
        [DataMember] public bool DomainAttributeToPropertyDictionaryIsValid { get; set; }
        [DataMember] public De.Lantavo.Common.Components.LantavoAccountingFieldRestrictionDictionary FieldRestriction { get; set; }

        /// <summary>
        /// Encrypts the plain domain password, which is then removed.
        /// </summary>
        public void SetEncryptedPassword(ILantavoMasterSecretEncryptionProvider encryptionProvider)
        {
            // Follows the same steps as the other passwords: a null provider throws, a null
            // DomainPassword returns without change, and the plain value is cleared only after
            // encrypting.
            if (encryptionProvider == null) throw new ArgumentNullException(nameof(encryptionProvider));
            if (DomainPassword == null) return;
            var encrypted = encryptionProvider.Encrypt(DomainPassword);
            DomainPasswordEncrypted = encrypted.cipher;
            DomainPasswordPublicKey = encrypted.publicKey;
            DomainPasswordSalt = encrypted.salt;
            DomainPasswordNonce = encrypted.iv;
            DomainPassword = null;
        }
    }
}
