/*
 * Holds one client connection setting that can be serialized and that reports its changes. Each
 * setter compares the new value with the stored one and raises PropertyChanged only on a real
 * change, so assigning the same value again is silent. The constructors start from defaults and
 * then copy another setting through UpdateFrom, which assigns every copied property through its
 * setter and rebuilds the template list. The static equality helpers compare two settings field by
 * field and then compare the template lists entry by entry. ServerIsOnline and ServerIsConnectable
 * are only runtime status: they are neither copied nor compared.
 */
namespace De.Lantavo.Client.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.Lantavo.Common;

    /// <summary>
    /// With DataContract serialization only members marked DataMember are written, so
    /// ServerIsOnline, ServerIsConnectable and the IgnoreDataMember-marked WorkingOffline are never
    /// serialized.
    /// </summary>
    [DataContract]
    public sealed class LantavoClientConnectionSetting : ILantavoClientConnectionSettingReadOnly
        , INotifyPropertyChanged, ILantavoUpdateFrom<ILantavoClientConnectionSettingReadOnly>, ILantavoUpdateFrom<LantavoClientConnectionSetting>
    {
        public const string DefaultDisplayName = "Localhost";
        public const string DefaultImageProDisplayName = "<Standalone: ImagePro>";
        public const string DefaultScanOnlyDisplayName = "<Standalone: scan-only>";
        public const string DemoDisplayNamePrefix = "<Demo>";
        /// <summary>
        /// The port is unsigned, so 0 marks "no server port"; the default constructor starts every
        /// setting with it.
        /// </summary>
        public const uint NoServerPort = 0;
        /// <summary>
        /// These names are the strings passed to OnPropertyChanged, so listeners can match
        /// PropertyChangedEventArgs.PropertyName against these constants instead of literals.
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";
        public const string ClientConnectionTypePropertyName = "ClientConnectionType";
        public const string ServerHostPropertyName = "ServerHost";
        public const string ServerPortPropertyName = "ServerPort";
        public const string ServerMacAddressPropertyName = "ServerMacAddress";
        public const string UseSecuredConnectionPropertyName = "UseSecuredConnection";
        public const string UseClientCredentialTypeWindowsPropertyName = "UseClientCredentialTypeWindows";
        public const string LocalFileTransmissionModePropertyName = "LocalFileTransmissionMode";
        public const string WorkingOfflinePropertyName = "WorkingOffline";
        public const string ServerIsOnlinePropertyName = "ServerIsOnline";
        public const string IsColorPropertyName = "IsColor";
        public const string SoftwareVersionPropertyName = "SoftwareVersion";

        private string _softwareVersion = string.Empty;
        private string myDisplayName;
        private LantavoClientConnectionType myClientConnectionType;

        private string myServerHost;
        private uint myServerPort;
        private byte[] myServerMacAddress;
        private bool myUseSecuredConnection;
        private bool myUseClientCredentialTypeWindows;
        private LantavoLocalFileTransmissionMode myLocalFileTransmissionMode;
        private bool myWorkingOffline;
        /// <summary>
        /// Unlike the other flags this one starts as true, and neither the constructor nor
        /// UpdateFrom assigns it.
        /// </summary>
        private bool _serverIsConnectable = true;

        /// <summary>
        /// Every default goes through a setter, so the fields end up as listed here.
        /// TemplateSettings is assigned a new collection here, and its setter is private.
        /// </summary>
        public LantavoClientConnectionSetting()
        {
            DisplayName = string.Empty;
            ClientConnectionType = LantavoClientConnectionType.Standalone;
            ServerHost = null;
            ServerPort = NoServerPort;
            ServerMacAddress = null;
            UseSecuredConnection = false;
            UseClientCredentialTypeWindows = false;
            LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.Autodetect;
            TemplateSettings = new ObservableCollection<LantavoClientTemplateSetting>();
            WorkingOffline = false;
            SoftwareVersion = string.Empty;
            IsColor = false;
        }

        /// <summary>
        /// Fills in the defaults first and then overwrites them, so a null other throws
        /// ArgumentNullException from UpdateFrom after the defaults are set.
        /// </summary>
        public LantavoClientConnectionSetting(LantavoClientConnectionSetting other)
            : this()
        {
            UpdateFrom(other);
        }

        public LantavoClientConnectionSetting(ILantavoClientConnectionSettingReadOnly other)
            : this()
        {
            UpdateFrom(other);
        }

        [DataMember]
        public string DisplayName
        {
            get { return myDisplayName; }
            set
            {
                if (myDisplayName != value)
                {
                    myDisplayName = value;
                    OnPropertyChanged(DisplayNamePropertyName);
                }
            }
        }

        [DataMember]
        public LantavoClientConnectionType ClientConnectionType
        {
            get { return myClientConnectionType; }
            set
            {
                if (myClientConnectionType != value)
                {
                    myClientConnectionType = value;
                    OnPropertyChanged(ClientConnectionTypePropertyName);
                }
            }
        }

        [DataMember]
        public string ServerHost
        {
            get { return myServerHost; }
            set
            {
                if (myServerHost != value)
                {
                    myServerHost = value;
                    OnPropertyChanged(ServerHostPropertyName);
                }
            }
        }

        [DataMember]
        public uint ServerPort
        {
            get { return myServerPort; }
            set
            {
                if (myServerPort != value)
                {
                    myServerPort = value;
                    OnPropertyChanged(ServerPortPropertyName);
                }
            }
        }

        [DataMember]
        public byte[] ServerMacAddress
        {
            get { return myServerMacAddress; }
            set
            {
                // Compares by content through ArraysEqual, so assigning another array with the
                // same bytes raises no notification; a null value is stored as null without
                // calling ArrayCopy.
                if (!LantavoNewToolsPortable.ArraysEqual(myServerMacAddress, value))
                {
                    myServerMacAddress = (null != value) ? LantavoNewToolsPortable.ArrayCopy(value) : null;
                    OnPropertyChanged(ServerMacAddressPropertyName);
                }
            }
        }

        [DataMember]
        public bool UseSecuredConnection
        {
            get { return myUseSecuredConnection; }
            set
            {
                if (myUseSecuredConnection != value)
                {
                    myUseSecuredConnection = value;
                    OnPropertyChanged(UseSecuredConnectionPropertyName);
                }
            }
        }

        /// <summary>
        /// IsRequired = false lets serialized data that lacks this member still deserialize,
        /// leaving the field at its default.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool UseClientCredentialTypeWindows
        {
            get { return myUseClientCredentialTypeWindows; }
            set
            {
                if (myUseClientCredentialTypeWindows != value)
                {
                    myUseClientCredentialTypeWindows = value;
                    OnPropertyChanged(UseClientCredentialTypeWindowsPropertyName);
                }
            }
        }

        [DataMember]
        public LantavoLocalFileTransmissionMode LocalFileTransmissionMode
        {
            get { return myLocalFileTransmissionMode; }
            set
            {
                if (myLocalFileTransmissionMode != value)
                {
                    myLocalFileTransmissionMode = value;
                    OnPropertyChanged(LocalFileTransmissionModePropertyName);
                }
            }
        }

        /// <summary>
        /// IsRequired = true makes deserialization fail when the list is absent. Because the setter
        /// is private, UpdateTemplateSettingFrom changes this collection in place with Clear and
        /// Add and never replaces it.
        /// </summary>
        [DataMember(IsRequired = true)]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "For ATP-309")]
        public ObservableCollection<LantavoClientTemplateSetting> TemplateSettings { get; private set; }

        /// <summary>
        /// Not serialized, but UpdateFrom copies it and ToString shows it, while ValueEquals does
        /// not compare it.
        /// </summary>
        [IgnoreDataMember]
        public bool WorkingOffline
        {
            get { return myWorkingOffline; }
            set
            {
                if (myWorkingOffline != value)
                {
                    myWorkingOffline = value;
                    OnPropertyChanged(WorkingOfflinePropertyName);
                }
            }
        }

        private bool _isColor;

        [DataMember(IsRequired = false)]
        public bool IsColor
        {
            get { return _isColor; }
            set
            {
                if (_isColor == value)
                {
                    return;
                }

                _isColor = value;
                OnPropertyChanged(IsColorPropertyName);
            }
        }

        [DataMember(IsRequired = false)]
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion == value)
                {
                    return;
                }

                _softwareVersion = value;
                OnPropertyChanged(SoftwareVersionPropertyName);
            }
        }

        /// <summary>
        /// No DataMember and no handling in UpdateFrom or ValueEquals, so this status stays local
        /// to the instance.
        /// </summary>
        private bool _serverIsOnline;

        /// <summary>
        ///     This is an online status information.  It may conflict with <seealso cref="WorkingOffline" />.
        /// </summary>
        public bool ServerIsOnline
        {
            get { return _serverIsOnline; }
            set
            {
                if (_serverIsOnline == value)
                {
                    return;
                }

                _serverIsOnline = value;
                OnPropertyChanged(ServerIsOnlinePropertyName);
            }
        }

        public const string ServerIsConnectablePropertyName = "ServerIsConnectable";

        /// <summary>
        /// Has no DataMember either; it is not copied by UpdateFrom and not compared by
        /// ValueEquals.
        /// </summary>
        public bool ServerIsConnectable
        {
            get { return _serverIsConnectable; }
            set
            {
                if (_serverIsConnectable == value)
                {
                    return;
                }

                _serverIsConnectable = value;
                OnPropertyChanged(ServerIsConnectablePropertyName);
            }
        }

        public void UpdateFrom(LantavoClientConnectionSetting other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The cast selects the interface overload, so both overloads share one copy routine
            // after their own null check.
            UpdateFrom((ILantavoClientConnectionSettingReadOnly)other);
        }

        /// <summary>
        /// Each assignment raises its own notification as soon as it changes a value. Listeners can
        /// therefore see a half-updated setting, for example a new ServerHost alongside the old
        /// ServerPort.
        /// </summary>
        public void UpdateFrom(ILantavoClientConnectionSettingReadOnly other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            DisplayName = other.DisplayName;
            ClientConnectionType = other.ClientConnectionType;
            ServerHost = other.ServerHost;
            ServerPort = other.ServerPort;
            ServerMacAddress = other.ServerMacAddress;
            UseSecuredConnection = other.UseSecuredConnection;
            UseClientCredentialTypeWindows = other.UseClientCredentialTypeWindows;
            LocalFileTransmissionMode = other.LocalFileTransmissionMode;
            WorkingOffline = other.WorkingOffline;
            SoftwareVersion = other.SoftwareVersion;
            IsColor = other.IsColor;
            // The template list is rebuilt last, after all the scalar properties have been copied.
            UpdateTemplateSettingFrom(other);
        }

        /// <summary>
        /// Replaces the whole list: Clear, then one new LantavoClientTemplateSetting per source entry,
        /// each built with its constructor rather than sharing the source instances. A null source
        /// list leaves this list empty.
        /// </summary>
        public void UpdateTemplateSettingFrom(ILantavoClientConnectionSettingReadOnly other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            TemplateSettings.Clear();
            if (other.TemplateSettings != null)
            {
                foreach (LantavoClientTemplateSetting templateSetting in other.TemplateSettings)
                {
                    TemplateSettings.Add(new LantavoClientTemplateSetting(templateSetting));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Formats the name, connection type, host and port, plus " Offline" when WorkingOffline is
        /// set; for example DisplayName "Lab", Standalone, host "srv", port 8080 and offline give
        /// "Lab (Standalone:srv:8080 Offline)".
        /// </summary>
        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat(
                "{0} ({1}:{2}:{3}{4})",
                DisplayName,
                ClientConnectionType,
                ServerHost,
                ServerPort,
                WorkingOffline ? " Offline" : string.Empty);
        }

        /// <summary>
        /// Full comparison: connectionOnly is false, so every compared field must match.
        /// </summary>
        public static bool ValueEquals(
            ILantavoClientConnectionSettingReadOnly setting1,
            ILantavoClientConnectionSettingReadOnly setting2)
        {
            return ValueEquals(setting1, setting2, false);
        }

        /// <summary>
        /// Passes the same false flag as ValueEquals, so for any pair of settings both methods
        /// return the same result.
        /// </summary>
        public static bool RelevantValueEquals(
            ILantavoClientConnectionSettingReadOnly setting1,
            ILantavoClientConnectionSettingReadOnly setting2)
        {
            return ValueEquals(setting1, setting2, false);
        }

        /// <summary>
        /// With connectionOnly true, DisplayName, UseSecuredConnection,
        /// UseClientCredentialTypeWindows and LocalFileTransmissionMode are ignored, while the
        /// type, host, port, MAC address, SoftwareVersion, IsColor and templates must still match.
        /// </summary>
        public static bool ConnectionValueEquals(
            ILantavoClientConnectionSettingReadOnly setting1,
            ILantavoClientConnectionSettingReadOnly setting2)
        {
            return ValueEquals(setting1, setting2, true);
        }

        /// <summary>
        /// For example "Lab" becomes "&lt;Demo&gt; Lab"; a null base name yields "&lt;Demo&gt; "
        /// because string concatenation treats null as empty.
        /// </summary>
        public static string GetDemoDisplayName(string baseDisplayName)
        {
            return DemoDisplayNamePrefix + " " + baseDisplayName;
        }

        /// <summary>
        /// Matches the prefix without regard to case and needs no following space, so
        /// "&lt;demo&gt;Lab" also counts, while null returns false.
        /// </summary>
        public static bool IsDemoDisplayName(string displayName)
        {
            return displayName != null
                   && displayName.StartsWith(DemoDisplayNamePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private static bool ValueEquals(
            ILantavoClientConnectionSettingReadOnly setting1,
            ILantavoClientConnectionSettingReadOnly setting2,
            bool connectionOnly)
        {
            // Also covers two null arguments, which count as equal; exactly one null argument
            // falls through to the next check and gives false.
            if (ReferenceEquals(setting1, setting2))
            {
                return true;
            }

            if (setting1 == null || setting2 == null)
            {
                return false;
            }

            var result = true;
            // Once result is false, the && stops every later comparison from running. With
            // connectionOnly true, the "|| connectionOnly" part makes this check pass whatever the
            // names are.
            result = result && ((setting1.DisplayName == setting2.DisplayName) || connectionOnly);
            result = result && (setting1.ClientConnectionType == setting2.ClientConnectionType);
            // String == compares ordinally and is case-sensitive, so hosts "SRV" and "srv" count
            // as different.
            result = result && (setting1.ServerHost == setting2.ServerHost);
            result = result && (setting1.ServerPort == setting2.ServerPort);
            // The MAC address arrays are compared by content through ArraysEqual rather than by
            // reference.
            result = result && LantavoNewToolsPortable.ArraysEqual(setting1.ServerMacAddress, setting2.ServerMacAddress);
            result = result && ((setting1.UseSecuredConnection == setting2.UseSecuredConnection) || connectionOnly);
            result = result
                     && ((setting1.UseClientCredentialTypeWindows == setting2.UseClientCredentialTypeWindows)
                         || connectionOnly);
            result = result
                     && ((setting1.LocalFileTransmissionMode == setting2.LocalFileTransmissionMode) || connectionOnly);
            result = result && (setting1.SoftwareVersion == setting2.SoftwareVersion);
            result = result && (setting1.IsColor == setting2.IsColor);

            if (result)
            {
                // Templates are paired by index, so order matters: lists [A, B] and [B, A] differ
                // unless A and B are value-equal to each other. Two null lists count as equal, one
                // null list makes the settings unequal, and a difference in count fails without
                // any entry being compared.
                if (setting1.TemplateSettings != null && setting2.TemplateSettings != null)
                {
                    if (setting1.TemplateSettings.Count == setting2.TemplateSettings.Count)
                    {
                        for (var i = 0; i < setting1.TemplateSettings.Count; i++)
                        {
                            if (!setting1.TemplateSettings[i].ValueEquals(setting2.TemplateSettings[i]))
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (setting1.TemplateSettings != null || setting2.TemplateSettings != null)
                {
                    result = false;
                }
            }

            return result;
        }

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Every property notification goes through this overload, so
            // LantavoNewToolsPortable.Raise is the single place where PropertyChanged is invoked.
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Wraps the name in new event arguments on each call, so the argument object is never
            // shared between raises.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
