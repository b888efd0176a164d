/*
 * Carries scanner data between the server, the scan service and the client: scanner descriptions
 * and resolutions, the state a scanner reports, its firmware and serial number, and the request
 * and result of one scan. Most types are plain serializable holders, and some members are also
 * mapped to XML attributes. LantavoScannerInformation raises PropertyChanged for each changed
 * value and takes over data through Merge. LantavoScannerStateInfo compares all five of its
 * members in ValueEquals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Names and describes a scanner model.
    /// </summary>
    [DataContract]
    public class LantavoScannerDescription
    {
        /// <summary>
        /// Marked both as data members and as XML attributes, so the same class works with
        /// DataContractSerializer and XmlSerializer. With no name given, the XML attribute takes
        /// the property name.
        /// </summary>
        [DataMember, XmlAttribute] public string DisplayName { get; set; }
        [DataMember, XmlAttribute] public string DeviceName { get; set; }
        [DataMember, XmlAttribute] public string Manufacturer { get; set; }
        [DataMember, XmlAttribute] public double MaximumWidth { get; set; }

        /// <summary>Whether previews show the border the scanner cannot scan.</summary>
        [DataMember, XmlAttribute] public bool ShowHardBorder { get; set; }
    }

    /// <summary>
    /// Resolutions of a scanner in dpi, across (X) and along (Y) the document.
    /// </summary>
    [DataContract]
    public class LantavoScannerResolution
    {
        [DataMember] public LantavoSizeTuple PhysicalResolution { get; set; }
    }

    /// <summary>
    /// A scanner the server knows, as described in its scanner XML file.
    /// </summary>
    [DataContract]
    public class LantavoScannerInfo
    {
        /// <summary>
        /// Creates the description and the resolution, so a new instance has objects instead of
        /// null. A value assigned later can still be null, and ToString handles that case.
        /// </summary>
        public LantavoScannerInfo()
        {
            ScannerDescription = new LantavoScannerDescription();
            Resolution = new LantavoScannerResolution();
        }

        [DataMember, XmlAttribute] public int ScannerIndex { get; set; }
        [DataMember, XmlAttribute] public LantavoInstalled Installed { get; set; }
        [DataMember] public string ResourceDirectory { get; set; }
        [DataMember] public string IccFile { get; set; }
        [DataMember] public LantavoScannerDescription ScannerDescription { get; set; }
        [DataMember] public LantavoScannerResolution Resolution { get; set; }

        /// <summary>
        /// Uses DisplayName and falls back to DeviceName only when DisplayName is null; an empty
        /// DisplayName is returned as it is. Without a description the result is null.
        /// </summary>
        public override string ToString() => ScannerDescription?.DisplayName ?? ScannerDescription?.DeviceName;
    }

    /// <summary>
    /// A flags enum whose values are powers of two, so they combine: HardwareIssue | DeviceBusy is
    /// 2 + 8 = 10, and None (0) means no error. Test single errors with a mask or HasFlag, not with
    /// ==.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoScannerErrors
    {
        [EnumMember] None = 0,
        [EnumMember] AuthorizationFailure = 1,
        [EnumMember] HardwareIssue = 2,
        [EnumMember] TemporarilyUnavailable = 4,
        [EnumMember] DeviceBusy = 8,
    }

    /// <summary>
    /// Also a flags enum, so Idle and Busy can both be set (value 3). None is 0.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoScannerActivities
    {
        [EnumMember] None = 0,
        [EnumMember] Idle = 1,
        [EnumMember] Busy = 2,
    }

    /// <summary>
    /// What the server reports about a scanner's state.
    /// </summary>
    [DataContract]
    public class LantavoScannerStateInfo
    {
        [DataMember] public LantavoScannerErrors Errors { get; set; }
        [DataMember] public LantavoScannerActivities Activities { get; set; }
        [DataMember] public LantavoScannerHardwareState HardwareState { get; set; }
        [DataMember] public LantavoScannerDocumentState DocumentState { get; set; }
        [DataMember] public LantavoScannerButtonState ButtonState { get; set; }

        /// <summary>
        /// A null other gives false. The error and activity flags are compared with ==, so two
        /// states are equal only when exactly the same flags are set.
        /// </summary>
        public bool ValueEquals(LantavoScannerStateInfo other)
        {
            return other != null && Errors == other.Errors && Activities == other.Activities && HardwareState == other.HardwareState
                && DocumentState == other.DocumentState && ButtonState == other.ButtonState;
        }
    }
}

namespace De.Lantavo.Scanner
{
    /// <summary>
    /// Firmware and serial number the scan service reads from the scanner.
    /// </summary>
    [DataContract]
    public class LantavoScannerInformation : INotifyPropertyChanged
    {
        private string _displayName;
        private string _firmwareVersion;
        private string _serialNumber;

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            // Raises PropertyChanged only when the new string differs by ordinal comparison, so
            // setting the same text again is silent. The other two setters follow the same rule.
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(nameof(DisplayName)); } }
        }

        [DataMember]
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { if (_firmwareVersion != value) { _firmwareVersion = value; OnPropertyChanged(nameof(FirmwareVersion)); } }
        }

        [DataMember]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { if (_serialNumber != value) { _serialNumber = value; OnPropertyChanged(nameof(SerialNumber)); } }
        }

        /// <summary>
        /// Takes over firmware and serial number; the display name is the client's own.
        /// </summary>
        public void Merge(LantavoScannerInformation other)
        {
            // A null source leaves all values unchanged.
            if (other == null)
            {
                return;
            }
            // Both values go through their setters, so Merge raises PropertyChanged only for the
            // ones that actually differ. Null values from the source are taken over too.
            FirmwareVersion = other.FirmwareVersion;
            SerialNumber = other.SerialNumber;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// One scan the scan service is asked to make.
    /// </summary>
    [DataContract]
    public class LantavoScanRequest
    {
        /// <summary>
        /// Parameterless, for serializers; every member keeps its default value.
        /// </summary>
        public LantavoScanRequest()
        {
        }

        /// <summary>
        /// Stores the arguments unchanged. With a null setting, ColorMode gets the default value of
        /// LantavoColorMode instead of throwing.
        /// </summary>
        public LantavoScanRequest(LantavoScanSetting scanSetting, bool isPreviewScan, double outputResolution, LantavoDocumentFormatType documentFormatType, LantavoScanSpeed scanSpeed)
        {
            ScanSetting = scanSetting;
            IsPreviewScan = isPreviewScan;
            OutputResolution = outputResolution;
            DocumentFormatType = documentFormatType;
            ScanSpeed = scanSpeed;
            // The colour mode of the scan is the one of its setting.
            ColorMode = scanSetting?.ColorMode ?? default;
        }

        [DataMember] public LantavoScanSetting ScanSetting { get; set; }
        [DataMember] public bool IsPreviewScan { get; set; }
        [DataMember] public double OutputResolution { get; set; }
        [DataMember] public LantavoDocumentFormatType DocumentFormatType { get; set; }
        [DataMember] public LantavoScanSpeed ScanSpeed { get; set; }
        [DataMember] public LantavoColorMode ColorMode { get; set; }
    }

    /// <summary>
    /// What a finished scan gave.
    /// </summary>
    [DataContract]
    public class LantavoScanResult
    {
        [DataMember] public bool ScanSuccessful { get; set; }
        [DataMember] public string OutputFileName { get; set; }
        [DataMember] public int PageCount { get; set; }
        [DataMember] public double WidthMillimeter { get; set; }
        [DataMember] public double HeightMillimeter { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
    }
}
