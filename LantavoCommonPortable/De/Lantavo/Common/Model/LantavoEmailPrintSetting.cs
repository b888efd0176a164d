/*
 * Holds connection and polling settings for a POP3 or IMAP4 mailbox, plus a dictionary of custom
 * keyword texts, and reports changes through two events. Each serializable property setter stores
 * its field only when the value differs and then raises PropertyChanged with the matching name
 * constant. The keyword entries raise EmailSendCustomKeywordChanged only after
 * InstallEmailSendCustomKeywordEventHandler has hooked them. Both constructors fill fields
 * directly and then call UpdateEmailSendCustomKeywordDictionary so every default keyword exists.
 * IsValid checks that the values are complete, ContentEquals and ValueEquals compare two settings
 * by value, and CopyContent writes another setting's values in through the setters.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace De.Lantavo.Common.Model
{
    [DataContract]
    public class LantavoEmailPrintSetting : ILantavoValueEquatable<LantavoEmailPrintSetting>, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each name constant equals the name of its property and is the name PropertyChanged
        /// reports, so listeners can compare against these constants instead of literals.
        /// </summary>
        public const string ServerTypePropertyName = "ServerType";
        private LantavoEmailSendServerType _serverType;

        public const string ConnectionSecurityTypePropertyName = "ConnectionSecurityType";
        private LantavoEmailSendConnectionSecurityType _connectionSecurityType;

        public const string PortNumberPropertyName = "PortNumber";
        private UInt16 _portNumber;

        public const string ServerNamePropertyName = "ServerName";
        private string _serverName;

        public const string UserNamePropertyName = "UserName";
        private string _userName;

        /// <summary>
        /// Raised by the EncryptedPassword setter, so a listener sees "Password" whenever the
        /// stored encrypted text changes, whether it was set through Password or directly.
        /// </summary>
        public const string PasswordPropertyName = "Password";
        private string _encryptedPassword;

        public const string EmailAddressPropertyName = "EmailAddress";
        private string _emailAddress;

        public const string InboxFolderPropertyName = "InboxFolder";
        private string _inboxFolder;

        public const string PollingIntervalPropertyName = "PollingInterval";
        private double _pollingInterval;

        public const string OnHoldPropertyName = "OnHold";
        private bool _onHold;

        /// <summary>
        /// IsValid rejects any PollingInterval below this value; the constructor default of 3
        /// passes.
        /// </summary>
        public const double MINIMUM_POLLING_INTERVAL_MINUTES = 1.0;
        /// <summary>
        /// GetDefaultPort returns this same value for any server and security pairing it does not
        /// map, and IsValid's range check of 1 to UInt16.MaxValue rejects it.
        /// </summary>
        public const UInt16 INVALID_PORT = 0;

        /// <summary>
        /// Setting a property to its current value raises nothing; only a real change updates the
        /// field and fires PropertyChanged once.
        /// </summary>
        [DataMember] public LantavoEmailSendServerType ServerType { get { return _serverType; } set { if (value != _serverType) { _serverType = value; OnPropertyChanged(ServerTypePropertyName); } } }
        [DataMember] public LantavoEmailSendConnectionSecurityType ConnectionSecurityType { get { return _connectionSecurityType; } set { if (value != _connectionSecurityType) { _connectionSecurityType = value; OnPropertyChanged(ConnectionSecurityTypePropertyName); } } }
        [DataMember] public UInt16 PortNumber { get { return _portNumber; } set { if (value != _portNumber) { _portNumber = value; OnPropertyChanged(PortNumberPropertyName); } } }
        [DataMember] public string ServerName { get { return _serverName; } set { if (value != _serverName) { _serverName = value; OnPropertyChanged(ServerNamePropertyName); } } }
        [DataMember] public string UserName { get { return _userName; } set { if (value != _userName) { _userName = value; OnPropertyChanged(UserNamePropertyName); } } }
        /// <summary>
        /// Not a data member, so only EncryptedPassword is serialized; reads and writes go through
        /// LantavoNewToolsPortable.SimpleDecrypt and SimpleEncrypt on every access, and setting the
        /// same text again raises nothing only if SimpleEncrypt yields the same stored string.
        /// </summary>
        public string Password { get { return LantavoNewToolsPortable.SimpleDecrypt(EncryptedPassword); } set { EncryptedPassword = LantavoNewToolsPortable.SimpleEncrypt(value); } }

        /// <summary>
        /// Private but marked as a data member, so the serializer reads and writes the stored
        /// encrypted text while callers work only with Password.
        /// </summary>
        [DataMember] private string EncryptedPassword { get { return _encryptedPassword; } set { if (_encryptedPassword != value) { _encryptedPassword = value; OnPropertyChanged(PasswordPropertyName); } } }
        [DataMember] public string EmailAddress { get { return _emailAddress; } set { if (_emailAddress != value) { _emailAddress = value; OnPropertyChanged(EmailAddressPropertyName); } } }
        [DataMember] public string InboxFolder { get { return _inboxFolder; } set { if (_inboxFolder != value) { _inboxFolder = value; OnPropertyChanged(InboxFolderPropertyName); } } }
        [DataMember] public double PollingInterval { get { return _pollingInterval; } set { if (_pollingInterval != value) { _pollingInterval = value; OnPropertyChanged(PollingIntervalPropertyName); } } }
        [DataMember] public bool OnHold { get { return _onHold; } set { if (_onHold != value) { _onHold = value; OnPropertyChanged(OnHoldPropertyName); } } }

        /// <summary>
        /// Serialized under the name "EmailSendCustomKeywords"; the public property has no setter,
        /// so only this class replaces the dictionary, and code that may see it null calls
        /// UpdateEmailSendCustomKeywordDictionary first.
        /// </summary>
        [DataMember(Name = "EmailSendCustomKeywords")] LantavoEmailSendCustomKeywordDictionary _emailSendCustomKeywordDictionary;
        public LantavoEmailSendCustomKeywordDictionary EmailSendCustomKeywordDictionary { get { return _emailSendCustomKeywordDictionary; } }

        public LantavoEmailPrintSetting()
        {
            // Fields are set directly so construction raises no PropertyChanged. With POP3 and
            // None, GetDefaultPort gives 110 and GetDefaultInboxFolder gives "".
            _serverType = LantavoEmailSendServerType.POP3;
            _connectionSecurityType = LantavoEmailSendConnectionSecurityType.None;
            _portNumber = GetDefaultPort(_serverType, _connectionSecurityType);
            _inboxFolder = GetDefaultInboxFolder(_serverType);
            _pollingInterval = 3;
            _emailSendCustomKeywordDictionary = new LantavoEmailSendCustomKeywordDictionary();
            // Fills the fresh, empty dictionary with the six default keyword texts.
            UpdateEmailSendCustomKeywordDictionary();
        }

        /// <summary>
        /// Copies fields directly, so no PropertyChanged is raised and the encrypted password is
        /// copied without decrypting. Keyword texts get new LantavoNotifyString objects, so later
        /// edits on one setting do not reach the other. No keyword handlers are installed here.
        /// </summary>
        public LantavoEmailPrintSetting(LantavoEmailPrintSetting emailPrintSetting)
        {
            if (emailPrintSetting == null)
                throw new ArgumentNullException("emailPrintSetting");

            this._serverType = emailPrintSetting._serverType;
            this._connectionSecurityType = emailPrintSetting._connectionSecurityType;
            this._portNumber = emailPrintSetting._portNumber;
            this._serverName = emailPrintSetting._serverName;
            this._userName = emailPrintSetting._userName;
            this._encryptedPassword = emailPrintSetting._encryptedPassword;
            this._emailAddress = emailPrintSetting._emailAddress;
            this._inboxFolder = emailPrintSetting._inboxFolder;
            this._pollingInterval = emailPrintSetting._pollingInterval;
            this._onHold = emailPrintSetting._onHold;
            _emailSendCustomKeywordDictionary = new LantavoEmailSendCustomKeywordDictionary();
            if (emailPrintSetting._emailSendCustomKeywordDictionary != null)
            {
                foreach (LantavoEmailSendCustomKeyword key in emailPrintSetting._emailSendCustomKeywordDictionary.Keys)
                    _emailSendCustomKeywordDictionary[key] = new LantavoNotifyString(emailPrintSetting._emailSendCustomKeywordDictionary[key]);
            }
            // Adds default texts for any of the six keywords the source lacked, so a copy always
            // has the full set even when the source did not.
            UpdateEmailSendCustomKeywordDictionary();
        }

        /// <summary>
        /// Raised with this setting as sender when a hooked keyword entry reports a change; the
        /// event name is the property name reported by the entry, not the keyword.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler EmailSendCustomKeywordChanged;

        protected virtual void OnEmailSendCustomKeywordChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(EmailSendCustomKeywordChanged, this, e);
        }

        protected void OnEmailSendCustomKeywordChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(EmailSendCustomKeywordChanged, this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Forwards only the property name; the keyword whose entry changed is not included in the
        /// raised arguments.
        /// </summary>
        void Entry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnEmailSendCustomKeywordChanged(e.PropertyName);
        }


        /// <summary>
        /// IMAP4 gives "INBOX"; every other server type, including None, gives an empty folder,
        /// which IsValid accepts because it checks the folder only for IMAP4.
        /// </summary>
        public static string GetDefaultInboxFolder(LantavoEmailSendServerType emailSendServerType)
        {
            if (emailSendServerType == LantavoEmailSendServerType.IMAP4)
                return "INBOX";
            else
                return "";
        }

        /// <summary>
        /// Maps the pair to a port; for example IMAP4 with SSL_TLS gives 993, POP3 with
        /// TLS_if_available gives 110, and any unmapped server or security value gives 0.
        /// </summary>
        public static UInt16 GetDefaultPort(LantavoEmailSendServerType emailSendServerType, LantavoEmailSendConnectionSecurityType emailSendConnectionSecurityType)
        {
            UInt16 result = 0;

            switch (emailSendServerType)
            {
                case LantavoEmailSendServerType.POP3:
                    switch (emailSendConnectionSecurityType)
                    {
                        case LantavoEmailSendConnectionSecurityType.None:
                        case LantavoEmailSendConnectionSecurityType.TLS_if_available:
                            result = 110;
                            break;
                        case LantavoEmailSendConnectionSecurityType.SSL_TLS:
                            result = 995;
                            break;
                        default:
                            result = 0;
                            break;
                    }
                    break;
                case LantavoEmailSendServerType.IMAP4:
                    switch (emailSendConnectionSecurityType)
                    {
                        case LantavoEmailSendConnectionSecurityType.None:
                        case LantavoEmailSendConnectionSecurityType.TLS_if_available:
                            result = 143;
                            break;
                        case LantavoEmailSendConnectionSecurityType.SSL_TLS:
                            result = 993;
                            break;
                        default:
                            result = 0;
                            break;
                    }
                    break;
                default:
                    result = 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds only missing keys and keeps existing texts, so calling it again never overwrites
        /// user edits. It also replaces a null dictionary, which can occur when an instance is
        /// filled without running a constructor.
        /// </summary>
        public void UpdateEmailSendCustomKeywordDictionary()
        {
            if (_emailSendCustomKeywordDictionary == null)
                _emailSendCustomKeywordDictionary = new LantavoEmailSendCustomKeywordDictionary();

            if (!_emailSendCustomKeywordDictionary.ContainsKey(LantavoEmailSendCustomKeyword.CopyCounter))
                _emailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.CopyCounter] = new LantavoNotifyString("Copy");
            if (!_emailSendCustomKeywordDictionary.ContainsKey(LantavoEmailSendCustomKeyword.FilesCounter))
                _emailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.FilesCounter] = new LantavoNotifyString("File");
            if (!_emailSendCustomKeywordDictionary.ContainsKey(LantavoEmailSendCustomKeyword.MediaName))
                _emailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.MediaName] = new LantavoNotifyString("Media");
            if (!_emailSendCustomKeywordDictionary.ContainsKey(LantavoEmailSendCustomKeyword.Pin))
                _emailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.Pin] = new LantavoNotifyString("Pin");
            if (!_emailSendCustomKeywordDictionary.ContainsKey(LantavoEmailSendCustomKeyword.Scale))
                _emailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.Scale] = new LantavoNotifyString("Zoom");
            if (!_emailSendCustomKeywordDictionary.ContainsKey(LantavoEmailSendCustomKeyword.PagesCounter))
                _emailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.PagesCounter] = new LantavoNotifyString("Pages");

        }


        /// <summary>
        /// Each call adds one more subscription per current entry, so calling it twice makes every
        /// change raise EmailSendCustomKeywordChanged twice. Entries added later, for example by
        /// CopyContent or UpdateEmailSendCustomKeywordDictionary, need another call.
        /// </summary>
        public void InstallEmailSendCustomKeywordEventHandler()
        {
            if (_emailSendCustomKeywordDictionary != null)
            {
                foreach (LantavoEmailSendCustomKeyword key in _emailSendCustomKeywordDictionary.Keys)
                    _emailSendCustomKeywordDictionary[key].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Entry_PropertyChanged);
            }
        }

        /// <summary>
        /// Each check is joined with &amp;&amp;, so once one fails the rest are skipped and the
        /// result stays false. A freshly constructed setting fails because ServerName is still
        /// null.
        /// </summary>
        public bool IsValid()
        {
            bool result = true;

            result = result && (_serverType != LantavoEmailSendServerType.None);
            // Requires the security type to differ from its enum default (zero) value.
            result = result && (_connectionSecurityType != default(LantavoEmailSendConnectionSecurityType));
            // The cast to int lets the range 1 to UInt16.MaxValue be checked, which in effect only
            // rejects port 0.
            result = result && (LantavoNewToolsPortable.IsValueInRange((int)_portNumber, 1, UInt16.MaxValue));
            result = result && (!string.IsNullOrWhiteSpace(this._serverName));
            result = result && (!string.IsNullOrWhiteSpace(this._userName));
            // A password is required only for the two encrypted security types; the check looks at
            // the stored encrypted text, so no decryption happens here.
            if (_connectionSecurityType == LantavoEmailSendConnectionSecurityType.TLS_if_available || _connectionSecurityType == LantavoEmailSendConnectionSecurityType.SSL_TLS)
                result = result && (!string.IsNullOrWhiteSpace(this._encryptedPassword));
            result = result && (IsValidEmail(this._emailAddress));

            // POP3 settings may leave the folder empty; IMAP4 needs a non-blank folder name.
            if (_serverType == LantavoEmailSendServerType.IMAP4)
                result = result && (!string.IsNullOrWhiteSpace(this._inboxFolder));

            result = result && (this._pollingInterval >= MINIMUM_POLLING_INTERVAL_MINUTES);

            return result;
        }

        /// <summary>
        /// Compares through the public properties, so Password is decrypted on both sides before
        /// comparing.
        /// </summary>
        public bool ContentEquals(LantavoEmailPrintSetting other)
        {
            if (other == null) return false;
            if (object.ReferenceEquals(this, other)) return true;
            if (this.GetType() != other.GetType()) return false;

            if (this.ServerType != other.ServerType) return false;
            if (this.ConnectionSecurityType != other.ConnectionSecurityType) return false;
            if (this.PortNumber != other.PortNumber) return false;
            if (this.ServerName != other.ServerName) return false;
            if (this.UserName != other.UserName) return false;
            if (this.Password != other.Password) return false;
            if (this.EmailAddress != other.EmailAddress) return false;
            // Server types are already equal at this point, so the inbox folder is compared only
            // when both settings use IMAP4; two POP3 settings with different folders count as
            // equal here.
            if (this.ServerType == LantavoEmailSendServerType.IMAP4)
            {
                if (this.InboxFolder != other.InboxFolder) return false;
            }
            if (this.PollingInterval != other.PollingInterval) return false;
            if (this.OnHold != other.OnHold) return false;

            return CustomKeywordDictionaryEquals(other);
        }

        /// <summary>
        /// Writes through the property setters, so this instance raises PropertyChanged for each
        /// value that actually differs. Port and folder are copied as they are, not recomputed from
        /// the new server type.
        /// </summary>
        public void CopyContent(LantavoEmailPrintSetting source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            this.ServerType = source.ServerType;
            this.ConnectionSecurityType = source.ConnectionSecurityType;
            this.PortNumber = source.PortNumber;
            this.ServerName = source.ServerName;
            this.UserName = source.UserName;
            // Goes through Password, so the source text is decrypted and then encrypted again for
            // this instance.
            this.Password = source.Password;
            this.EmailAddress = source.EmailAddress;
            this.InboxFolder = source.InboxFolder;
            this.PollingInterval = source.PollingInterval;
            this.OnHold = source.OnHold;

            // The entries are replaced by new LantavoNotifyString objects, so handlers hooked to
            // the old entries stop receiving changes. Call
            // InstallEmailSendCustomKeywordEventHandler again afterwards. If this dictionary is
            // null, keywords are not copied at all. Missing default keywords are not refilled
            // here.
            if (_emailSendCustomKeywordDictionary != null)
            {
                _emailSendCustomKeywordDictionary.Clear();
                if (source._emailSendCustomKeywordDictionary != null)
                {
                    foreach (LantavoEmailSendCustomKeyword key in source._emailSendCustomKeywordDictionary.Keys)
                        _emailSendCustomKeywordDictionary[key] = new LantavoNotifyString(source._emailSendCustomKeywordDictionary[key]);
                }
            }
        }

        /// <summary>
        /// Writes one trace line per setting, each starting with prefix, and prints "***" in place
        /// of the password.
        /// </summary>
        public void TraceInfo(string prefix)
        {
            // Keyword lines get two extra spaces of indent so they nest under the begin and end
            // marker lines.
            var prefixBlank = "  " + prefix;
            LantavoTracer.TraceInfo(prefix + "ServerType             = {0}", ServerType);
            LantavoTracer.TraceInfo(prefix + "ConnectionSecurityType = {0}", ConnectionSecurityType);
            LantavoTracer.TraceInfo(prefix + "PortNumber             = {0}", PortNumber);
            LantavoTracer.TraceInfo(prefix + "ServerName             = {0}", ServerName);
            LantavoTracer.TraceInfo(prefix + "UserName               = {0}", UserName);
            LantavoTracer.TraceInfo(prefix + "Password               = {0}", "***");
            LantavoTracer.TraceInfo(prefix + "EmailAddress           = {0}", EmailAddress);
            // Matches ContentEquals by showing the inbox folder only for IMAP4.
            if (ServerType == LantavoEmailSendServerType.IMAP4)
                LantavoTracer.TraceInfo(prefix + "InboxFolder            = {0}", InboxFolder);
            LantavoTracer.TraceInfo(prefix + "PollingInterval        = {0}", PollingInterval);
            LantavoTracer.TraceInfo(prefix + "OnHold                 = {0}", OnHold);

            // The dictionary can be null on an instance whose keywords were never filled, in which
            // case no keyword lines are written.
            if (this.EmailSendCustomKeywordDictionary != null)
            {
                LantavoTracer.TraceInfo(prefix + "EmailSendCustomKeywordDictionary begin");
                foreach (LantavoEmailSendCustomKeyword key in this.EmailSendCustomKeywordDictionary.Keys)
                    LantavoTracer.TraceInfo(prefixBlank + LantavoTracer.Format(" {0} -> {1}", key, this.EmailSendCustomKeywordDictionary[key]));
                LantavoTracer.TraceInfo(prefix + "EmailSendCustomKeywordDictionary end");
            }
        }

        /// <summary>
        /// Same checks as ContentEquals, except that the inbox folder is always compared, whatever
        /// the server type.
        /// </summary>
        public virtual bool ValueEquals(LantavoEmailPrintSetting other, bool ignoreId)
        {
            if (other == null) return false;
            if (object.ReferenceEquals(this, other)) return true;
            if (this.GetType() != other.GetType()) return false;

            if (this.ServerType != other.ServerType) return false;
            if (this.ConnectionSecurityType != other.ConnectionSecurityType) return false;
            if (this.PortNumber != other.PortNumber) return false;
            if (this.ServerName != other.ServerName) return false;
            if (this.UserName != other.UserName) return false;
            if (this.Password != other.Password) return false;
            if (this.EmailAddress != other.EmailAddress) return false;
            if (this.InboxFolder != other.InboxFolder) return false;
            if (this.PollingInterval != other.PollingInterval) return false;
            if (this.OnHold != other.OnHold) return false;

            return CustomKeywordDictionaryEquals(other);
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        internal void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
        #endregion INotifyPropertyChanged

        #region Helper

        /// <summary>
        /// Two null dictionaries count as equal, and one null against one non-null as unequal.
        /// Otherwise both key sets must match and each keyword's text must be equal.
        /// </summary>
        bool CustomKeywordDictionaryEquals(LantavoEmailPrintSetting other)
        {
            if (_emailSendCustomKeywordDictionary != null)
            {
                if (other._emailSendCustomKeywordDictionary != null)
                {
                    // Checking containment in both directions proves the key sets are equal before
                    // any values are read, so the value loop below cannot hit a missing key.
                    foreach (LantavoEmailSendCustomKeyword key in _emailSendCustomKeywordDictionary.Keys)
                    {
                        if (!other._emailSendCustomKeywordDictionary.ContainsKey(key))
                            return false;
                    }

                    foreach (LantavoEmailSendCustomKeyword key in other._emailSendCustomKeywordDictionary.Keys)
                    {
                        if (!_emailSendCustomKeywordDictionary.ContainsKey(key))
                            return false;
                    }

                    foreach (LantavoEmailSendCustomKeyword key in other._emailSendCustomKeywordDictionary.Keys)
                    {
                        // Compares the text values, not the LantavoNotifyString references,
                        // because copies always hold new objects.
                        if (_emailSendCustomKeywordDictionary[key].Value != other._emailSendCustomKeywordDictionary[key].Value)
                            return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (other._emailSendCustomKeywordDictionary != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty or null address is rejected before any regex work. The match is
        /// case-insensitive and stops after 250 milliseconds, and a timeout is treated as an
        /// invalid address.
        /// </summary>
        private static bool IsValidEmail(string strIn)
        {
            // Return true if strIn is in valid e-mail format.
            if (string.IsNullOrEmpty(strIn))
                return false;
            try
            {
                // The local part is either a quoted string or a run that starts and ends with a
                // letter or digit and has no two dots in a row. The domain is either four
                // bracketed numbers or dotted labels ending in a final label of 2 to 24
                // characters.
                return Regex.IsMatch(strIn,
                      @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                      @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                      RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
        #endregion
    }
}
