using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Names a medium: its id within a media group and the version of its media information.
    /// </summary>
    [DataContract]
    public class LantavoMediaIdentifier : INotifyPropertyChanged
    {
        private long _mediaId;
        private long _mediaGroupId;
        private int _mediaVersionId;

        public LantavoMediaIdentifier()
        {
        }

        public LantavoMediaIdentifier(long mediaId, long mediaGroupId, int mediaVersionId)
        {
            _mediaId = mediaId;
            _mediaGroupId = mediaGroupId;
            _mediaVersionId = mediaVersionId;
        }

        [DataMember]
        public long MediaId
        {
            get { return _mediaId; }
            set { if (_mediaId != value) { _mediaId = value; OnPropertyChanged(nameof(MediaId)); } }
        }

        [DataMember]
        public long MediaGroupId
        {
            get { return _mediaGroupId; }
            set { if (_mediaGroupId != value) { _mediaGroupId = value; OnPropertyChanged(nameof(MediaGroupId)); } }
        }

        [DataMember]
        public int MediaVersionId
        {
            get { return _mediaVersionId; }
            set { if (_mediaVersionId != value) { _mediaVersionId = value; OnPropertyChanged(nameof(MediaVersionId)); } }
        }

        /// <summary>
        /// The media id as the printer's bidi channel names it.
        /// </summary>
        public string GetMediaIdAsString()
        {
            return MediaId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same medium in the same group; the version does not matter.
        /// </summary>
        public bool IsSameMedia(LantavoMediaIdentifier other)
        {
            return other != null && other.MediaId == MediaId && other.MediaGroupId == MediaGroupId;
        }

        public void CopyContentFrom(LantavoMediaIdentifier other) => UpdateComplexFrom(other);

        public void UpdateComplexFrom(LantavoMediaIdentifier other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            MediaId = other.MediaId;
            MediaGroupId = other.MediaGroupId;
            MediaVersionId = other.MediaVersionId;
        }

        public override bool Equals(object obj)
        {
            return obj is LantavoMediaIdentifier other && IsSameMedia(other) && other.MediaVersionId == MediaVersionId;
        }

        public override int GetHashCode() => HashCode.Combine(MediaId, MediaGroupId, MediaVersionId);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", MediaGroupId, MediaId, MediaVersionId);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Names a print mode by the tag it serves.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeIdentifier
    {
        [DataMember] public int PrintModeId { get; set; }
        [DataMember] public int TagId { get; set; }
        [DataMember] public int TagType { get; set; }

        public void UpdateComplexFrom(LantavoPrintModeIdentifier other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            PrintModeId = other.PrintModeId;
            TagId = other.TagId;
            TagType = other.TagType;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} (tag {1}/{2})", PrintModeId, TagId, TagType);
    }

    /// <summary>
    /// The full path to one print mode version of one medium.
    /// </summary>
    [DataContract]
    public class LantavoMediaPrintModeIdentifier
    {
        [DataMember] public long MediaId { get; set; }
        [DataMember] public long MediaGroupId { get; set; }
        [DataMember] public int MediaVersionId { get; set; }
        [DataMember] public LantavoColorantTypes ColorantType { get; set; }
        [DataMember] public int PrintModeId { get; set; }
        [DataMember] public int PrintModeVersionId { get; set; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}/{4}/{5}", MediaGroupId, MediaId, MediaVersionId, ColorantType, PrintModeId, PrintModeVersionId);
    }

    /// <summary>
    /// The printer's media type and sub type a medium is made for.
    /// </summary>
    [DataContract]
    public class LantavoMediaType
    {
        [DataMember, XmlAttribute] public string MediaTypeParameter { get; set; }
        [DataMember, XmlAttribute] public string MediaSubTypeParameter { get; set; }
        [DataMember, XmlAttribute] public string MediaTypeName { get; set; }
        [DataMember, XmlAttribute] public string MediaTypeDisplayName { get; set; }

        /// <summary>
        /// True when type and sub type both match the given parameters.
        /// </summary>
        public bool FitsFullMediaType(string mediaTypeParameter, string mediaSubTypeParameter)
        {
            return string.Equals(MediaTypeParameter, mediaTypeParameter, StringComparison.Ordinal)
                && string.Equals(MediaSubTypeParameter, mediaSubTypeParameter, StringComparison.Ordinal);
        }

        public LantavoMediaType DeepClone() => (LantavoMediaType)MemberwiseClone();

        public override string ToString() => MediaTypeDisplayName ?? MediaTypeName ?? MediaTypeParameter;
    }

    /// <summary>
    /// One version of the values of a print mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeVersion
    {
        [DataMember, XmlAttribute] public int Id { get; set; }
        [DataMember, XmlAttribute] public bool IsActive { get; set; }
        [DataMember, XmlAttribute] public bool IsCalibrated { get; set; }
        [DataMember, XmlAttribute] public DateTime CreationDate { get; set; }
        [DataMember, XmlAttribute] public int ResolutionX { get; set; }
        [DataMember, XmlAttribute] public int ResolutionY { get; set; }
        [DataMember, XmlAttribute] public int RenderDpi { get; set; }
        [DataMember, XmlAttribute] public int ImageEnhancement { get; set; }
        [DataMember] public string PrinterParams { get; set; }
        [DataMember] public LantavoDitheringParameter Dithering { get; set; } = new LantavoDitheringParameter();
        [DataMember] public LantavoColorManagementParameter ColorManagementParameter { get; set; } = new LantavoColorManagementParameter();
        [DataMember] public LantavoOverlapParameter Overlap { get; set; } = new LantavoOverlapParameter();
        [DataMember] public LantavoCmykProcessingParameter CmykProcessing { get; set; } = new LantavoCmykProcessingParameter();
        [DataMember] public LantavoColorSeparationParameter ColorSeparation { get; set; } = new LantavoColorSeparationParameter();

        /// <summary>A copy that shares no parts with this version.</summary>
        public LantavoPrintModeVersion Clone() => DeepClone();

        public LantavoPrintModeVersion DeepClone() => LantavoPresetContent.DeepCopy(this);

        /// <summary>
        /// Whether a calibration made for the other version still holds for this one: it does when
        /// both dither the same way at the same resolutions. Without meta information of the medium
        /// nothing can be said, and the calibration is dropped.
        /// </summary>
        public bool CanUseSameCalibration(LantavoPrintModeVersion other, LantavoPrintModeMetaInformation metaInformation)
        {
            if (other == null || metaInformation == null)
            {
                return false;
            }
            return ResolutionX == other.ResolutionX && ResolutionY == other.ResolutionY && RenderDpi == other.RenderDpi
                && Dithering.ValueEquals(other.Dithering);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} ({1}x{2}, active {3})", Id, ResolutionX, ResolutionY, IsActive);
    }

    /// <summary>
    /// A print mode of a medium with its versions.
    /// </summary>
    [DataContract]
    public class LantavoPrintMode
    {
        public LantavoPrintMode()
        {
            PrintModeVersions = new List<LantavoPrintModeVersion>();
            Tags = new List<int>();
        }

        [DataMember, XmlAttribute] public int Id { get; set; }
        [DataMember, XmlAttribute] public string DisplayName { get; set; }
        [DataMember, XmlAttribute] public int DefaultPrintModeVersionId { get; set; }
        [DataMember] public List<LantavoPrintModeVersion> PrintModeVersions { get; set; }
        [DataMember] public List<int> Tags { get; set; }

        /// <summary>
        /// The version marked active; the newest when none is marked.
        /// </summary>
        public LantavoPrintModeVersion ActivePrintModeVersion()
        {
            return PrintModeVersions.FirstOrDefault(x => x.IsActive) ?? PrintModeVersions.OrderByDescending(x => x.Id).FirstOrDefault();
        }

        public LantavoPrintModeVersion DefaultPrintModeVersion()
        {
            return PrintModeVersions.FirstOrDefault(x => x.Id == DefaultPrintModeVersionId) ?? PrintModeVersions.OrderBy(x => x.Id).FirstOrDefault();
        }

        public List<int> GetAllTags() => Tags.ToList();

        /// <summary>
        /// A copy of this print mode without its versions.
        /// </summary>
        public LantavoPrintMode CloneWithoutColorantPrintModes()
        {
            var result = (LantavoPrintMode)MemberwiseClone();
            result.PrintModeVersions = new List<LantavoPrintModeVersion>();
            result.Tags = Tags.ToList();
            return result;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} {1} ({2} versions)", Id, DisplayName, PrintModeVersions.Count);
    }

    /// <summary>
    /// The print modes a medium has for one set of colorants.
    /// </summary>
    [DataContract]
    public class LantavoMediaColorantCompatibility
    {
        public LantavoMediaColorantCompatibility()
        {
            PrintModes = new List<LantavoPrintMode>();
        }

        [DataMember, XmlAttribute] public LantavoColorantTypes ColorantTypes { get; set; }
        [DataMember] public List<LantavoPrintMode> PrintModes { get; set; }

        /// <summary>
        /// A copy without the print modes.
        /// </summary>
        public LantavoMediaColorantCompatibility CloneWithoutColorantPrintModes()
        {
            var result = (LantavoMediaColorantCompatibility)MemberwiseClone();
            result.PrintModes = new List<LantavoPrintMode>();
            return result;
        }
    }

    /// <summary>
    /// One version of the information of a medium.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoVersion
    {
        public LantavoMediaInfoVersion()
        {
            MediaColorantCompatibilities = new List<LantavoMediaColorantCompatibility>();
        }

        [DataMember, XmlAttribute] public int Id { get; set; }
        [DataMember, XmlAttribute] public bool IsActive { get; set; }
        [DataMember] public LantavoMediaType MediaType { get; set; }
        [DataMember] public List<LantavoMediaColorantCompatibility> MediaColorantCompatibilities { get; set; }

        /// <summary>
        /// A copy without the colorant compatibilities.
        /// </summary>
        public LantavoMediaInfoVersion CloneWithoutColorantCompatibilities()
        {
            var result = (LantavoMediaInfoVersion)MemberwiseClone();
            result.MediaType = MediaType?.DeepClone();
            result.MediaColorantCompatibilities = new List<LantavoMediaColorantCompatibility>();
            return result;
        }
    }

    /// <summary>
    /// All the printer knows about a medium, as stored in its media XML file.
    /// </summary>
    [DataContract]
    [XmlRoot("LantavoMediaInfo")]
    public class LantavoMediaInfo
    {
        public LantavoMediaInfo()
        {
            MediaInfoVersions = new List<LantavoMediaInfoVersion>();
        }

        [DataMember, XmlAttribute] public long MediaId { get; set; }
        [DataMember, XmlAttribute] public long MediaGroupId { get; set; }
        [DataMember, XmlAttribute] public string DisplayName { get; set; }
        [DataMember] public string PhysicalPath { get; set; }
        [DataMember] public List<LantavoMediaInfoVersion> MediaInfoVersions { get; set; }

        /// <summary>
        /// The version marked active; the newest when none is marked.
        /// </summary>
        public LantavoMediaInfoVersion ActiveMediaInfoVersion()
        {
            return MediaInfoVersions.FirstOrDefault(x => x.IsActive) ?? MediaInfoVersions.OrderByDescending(x => x.Id).FirstOrDefault();
        }
    }

    /// <summary>
    /// The path to the one print mode version a print object uses.
    /// </summary>
    [DataContract]
    public class LantavoMediaPrintModeVersionPath
    {
        [DataMember] public long MediaId { get; set; }
        [DataMember] public LantavoMediaInfoVersion MediaInfoVersion { get; set; }
        [DataMember] public LantavoMediaColorantCompatibility MediaColorantCompatibility { get; set; }
        [DataMember] public LantavoPrintMode PrintMode { get; set; }
        [DataMember] public LantavoPrintModeVersion PrintModeVersion { get; set; }
    }

    /// <summary>
    /// A print mode as listed in a media subset.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeSubset
    {
        [DataMember] public LantavoPrintModeIdentifier Identifier { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public LantavoColorantTypes ColorantType { get; set; }

        public override string ToString() => DisplayName ?? Identifier?.ToString();
    }

    /// <summary>
    /// The short form of a medium the client lists and selects.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoSubset
    {
        public LantavoMediaInfoSubset()
        {
            Identifier = new LantavoMediaIdentifier();
            PrintModeSubsets = new List<LantavoPrintModeSubset>();
            Tags = new List<int>();
        }

        [DataMember] public LantavoMediaIdentifier Identifier { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string LocalizationKey { get; set; }
        [DataMember] public LantavoMediaType MediaType { get; set; }
        [DataMember] public bool IsFavorite { get; set; }
        [DataMember] public int Order { get; set; }
        [DataMember] public long TargetId { get; set; }
        [DataMember] public LantavoMediaCreator Creator { get; set; }

        /// <summary>Whether the medium is loaded in a feeder of the printer.</summary>
        [DataMember] public bool IsLoaded { get; set; }

        /// <summary>Shown after the name, e.g. the media type slot; set by the client.</summary>
        public string DisplayExtension { get; set; }
        [DataMember] public List<LantavoPrintModeSubset> PrintModeSubsets { get; set; }
        [DataMember] public List<int> Tags { get; set; }

        public override string ToString() => DisplayName ?? Identifier?.ToString();
    }

    /// <summary>
    /// Meta information of the dither parameters of a medium, per dither pattern.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeMetaInformation
    {
        public LantavoPrintModeMetaInformation()
        {
            DitherPatternMetaInformation = new List<LantavoPrintModeMetaInformationEntry>();
        }

        [DataMember] public List<LantavoPrintModeMetaInformationEntry> DitherPatternMetaInformation { get; set; }
    }

    /// <summary>
    /// A tag that groups media (a media group or a user's tag).
    /// </summary>
    [DataContract]
    public class LantavoTag : LantavoListEntry<LantavoTag, LantavoPresetIconKey>
    {
        public override bool ValueEquals(LantavoTag other, bool ignoreId, bool ignoreIsActive) => ValueEqualsBase(other, ignoreId, ignoreIsActive);

        public override bool ContentEquals(LantavoTag other) => other != null && GetType() == other.GetType() && TagType == other.TagType;

        public override bool CopyContentFrom(LantavoTag sourceEntry, bool ignoreId) => CopyContentFromBase(sourceEntry, ignoreId);
    }

    /// <summary>
    /// A tag of print modes, e.g. a print quality, for one set of colorants.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeTag : LantavoListEntry<LantavoPrintModeTag, LantavoPresetIconKey>
    {
        [DataMember] public LantavoColorantTypes ColorantType { get; set; }
        [DataMember] public string LocalizationKey { get; set; }

        public override bool ValueEquals(LantavoPrintModeTag other, bool ignoreId, bool ignoreIsActive) => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ColorantType == other.ColorantType;

        public override bool ContentEquals(LantavoPrintModeTag other) => other != null && GetType() == other.GetType() && TagType == other.TagType && ColorantType == other.ColorantType;

        public override bool CopyContentFrom(LantavoPrintModeTag sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            ColorantType = sourceEntry.ColorantType;
            LocalizationKey = sourceEntry.LocalizationKey;
            return true;
        }
    }

    /// <summary>
    /// A print service the server knows, with its printers.
    /// </summary>
    [DataContract]
    public class LantavoPrintServiceInfo
    {
        public LantavoPrintServiceInfo()
        {
            PrinterIds = new List<long>();
        }

        [DataMember] public long Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string HostName { get; set; }
        [DataMember] public bool IsAvailable { get; set; }
        [DataMember] public List<long> PrinterIds { get; set; }
    }
}
