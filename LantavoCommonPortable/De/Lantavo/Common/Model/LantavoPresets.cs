using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Compares and copies preset contents through their data contract, so a preset needs no
    /// knowledge of the members of the setting it carries.
    /// </summary>
    public static class LantavoPresetContent
    {
        /// <summary>
        /// The data contract XML of the value; null for null.
        /// </summary>
        public static string ToXml<TValue>(TValue value)
        {
            if (value == null)
            {
                return null;
            }
            var serializer = new DataContractSerializer(value.GetType());
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// True when both values are null or serialize to the same XML.
        /// </summary>
        public static bool SameContent<TValue>(TValue left, TValue right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left == null || right == null || left.GetType() != right.GetType())
            {
                return false;
            }
            return string.Equals(ToXml(left), ToXml(right), StringComparison.Ordinal);
        }

        /// <summary>
        /// A deep copy through the data contract; null for null.
        /// </summary>
        public static TValue DeepCopy<TValue>(TValue value)
        {
            if (value == null)
            {
                return default;
            }
            var serializer = new DataContractSerializer(value.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (TValue)serializer.ReadObject(stream);
            }
        }
    }

    /// <summary>
    /// A list entry that stores one setting under a name, e.g. a print quality preset.
    /// </summary>
    [DataContract]
    public abstract class LantavoSettingPreset<T, TSetting> : LantavoListEntry<T, LantavoPresetIconKey>
        where T : LantavoSettingPreset<T, TSetting>
        where TSetting : class, new()
    {
        private TSetting _setting = new TSetting();

        [DataMember]
        public TSetting Setting
        {
            get { return _setting; }
            set
            {
                if (!ReferenceEquals(_setting, value))
                {
                    _setting = value;
                    OnPropertyChanged(nameof(Setting));
                }
            }
        }

        public override bool ValueEquals(T other, bool ignoreId, bool ignoreIsActive)
        {
            return ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEqualsCore(other);
        }

        /// <summary>
        /// Same type and same setting content; names and flags are not compared.
        /// </summary>
        public override bool ContentEquals(T other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return GetType() == other.GetType() && ContentEqualsCore(other);
        }

        public override bool CopyContentFrom(T sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId))
            {
                return false;
            }
            if (!ReferenceEquals(sourceEntry, this))
            {
                Setting = LantavoPresetContent.DeepCopy(sourceEntry.Setting);
                CopyAdditionalContentFrom(sourceEntry);
            }
            return true;
        }

        /// <summary>
        /// Compares what a derived preset adds to the setting.
        /// </summary>
        protected virtual bool ContentEqualsCore(T other)
        {
            return LantavoPresetContent.SameContent(Setting, other.Setting);
        }

        /// <summary>
        /// Copies what a derived preset adds to the setting.
        /// </summary>
        protected virtual void CopyAdditionalContentFrom(T sourceEntry)
        {
        }
    }

    /// <summary>
    /// A print quality: a print quality setting for the print modes of one tag.
    /// </summary>
    [DataContract]
    public class LantavoPrintQualityPreset : LantavoSettingPreset<LantavoPrintQualityPreset, LantavoPrintQualitySetting>
    {
        /// <summary>Set by the client after the presets arrive; not sent.</summary>
        public ILantavoProviders Providers { get; set; }

        [DataMember] public string LocalizationKey { get; set; }

        /// <summary>
        /// Id of the print mode tag the preset is made for; 0 fits every print mode.
        /// </summary>
        [DataMember] public int PrintModeTagId { get; set; }

        /// <summary>The print mode tag itself, when the client knows it.</summary>
        [DataMember] public LantavoTag PrintModeTag { get; set; }

        public LantavoColorManagementColorSpace ColorManagementColorSpace => Setting?.ColorManagementColorSpace ?? default;

        public bool IsFitting(LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
        {
            return IsFitting(setting, printModeSubset?.Identifier?.TagId ?? 0);
        }

        public bool IsFitting(LantavoPrintQualitySetting setting, int printModeTag)
        {
            return setting != null && FitsTag(printModeTag) && LantavoPresetContent.SameContent(Setting, setting);
        }

        public bool IsFitting(LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset)
        {
            return IsFitting(setting, printModeSubset?.Identifier?.TagId ?? 0);
        }

        public bool IsFitting(LantavoUnitaryPrintQualitySetting setting, int printModeTag)
        {
            // Only the plain setting part of the unitary setting is compared.
            return setting != null && FitsTag(printModeTag) && LantavoPresetContent.SameContent(Setting, new LantavoPrintQualitySetting(setting));
        }

        private bool FitsTag(int printModeTag) => PrintModeTagId == 0 || printModeTag == 0 || PrintModeTagId == printModeTag;

        protected override bool ContentEqualsCore(LantavoPrintQualityPreset other)
        {
            return PrintModeTagId == other.PrintModeTagId && base.ContentEqualsCore(other);
        }

        protected override void CopyAdditionalContentFrom(LantavoPrintQualityPreset sourceEntry)
        {
            PrintModeTagId = sourceEntry.PrintModeTagId;
            PrintModeTag = sourceEntry.PrintModeTag;
            LocalizationKey = sourceEntry.LocalizationKey;
        }
    }

    [DataContract]
    public class LantavoHpglPreset : LantavoSettingPreset<LantavoHpglPreset, LantavoHpglSetting>
    {
    }

    [DataContract]
    public class LantavoPsPreset : LantavoSettingPreset<LantavoPsPreset, LantavoPsSetting>
    {
    }

    [DataContract]
    public class LantavoScalingPlacementPreset : LantavoSettingPreset<LantavoScalingPlacementPreset, LantavoScalingPlacementSetting>
    {
    }

    [DataContract]
    public class LantavoStampPreset : LantavoSettingPreset<LantavoStampPreset, LantavoStampSetting>
    {
        /// <summary>
        /// Sub path of the stamp image on the server; empty for a text stamp.
        /// </summary>
        [DataMember] public string ImageSubpathName { get; set; }

        protected override bool ContentEqualsCore(LantavoStampPreset other)
        {
            return ImageSubpathName == other.ImageSubpathName && base.ContentEqualsCore(other);
        }

        protected override void CopyAdditionalContentFrom(LantavoStampPreset sourceEntry)
        {
            ImageSubpathName = sourceEntry.ImageSubpathName;
        }
    }

    [DataContract]
    public class LantavoScanQualityPreset : LantavoSettingPreset<LantavoScanQualityPreset, LantavoScanSetting>
    {
        /// <summary>Whether the preset is offered for colour scans.</summary>
        [DataMember] public bool ColorActive { get; set; } = true;

        /// <summary>Whether the preset is offered for black-and-white and grey scans.</summary>
        [DataMember] public bool BlackAndWhiteOrGrayActive { get; set; } = true;

        protected override bool ContentEqualsCore(LantavoScanQualityPreset other)
        {
            return ColorActive == other.ColorActive && BlackAndWhiteOrGrayActive == other.BlackAndWhiteOrGrayActive && base.ContentEqualsCore(other);
        }

        protected override void CopyAdditionalContentFrom(LantavoScanQualityPreset sourceEntry)
        {
            ColorActive = sourceEntry.ColorActive;
            BlackAndWhiteOrGrayActive = sourceEntry.BlackAndWhiteOrGrayActive;
        }

        public bool IsFitting(LantavoScanSetting setting)
        {
            return setting != null && LantavoPresetContent.SameContent(Setting, setting);
        }
    }

    [DataContract]
    public class LantavoTechnicalLabelPreset : LantavoSettingPreset<LantavoTechnicalLabelPreset, LantavoTechnicalLabel>
    {
    }

    [DataContract]
    public class LantavoEmailPrintPreset : LantavoSettingPreset<LantavoEmailPrintPreset, LantavoEmailPrintSetting>
    {
    }

    /// <summary>
    /// A folder the server watches; files put there are printed with the preset's job template.
    /// </summary>
    [DataContract]
    public class LantavoHotFolderPreset : LantavoListEntry<LantavoHotFolderPreset, LantavoPresetIconKey>
    {
        [DataMember] public string FolderPath { get; set; }
        [DataMember] public Guid TemplateId { get; set; }
        [DataMember] public bool DeleteAfterPrint { get; set; }

        public override bool ValueEquals(LantavoHotFolderPreset other, bool ignoreId, bool ignoreIsActive)
            => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEquals(other);

        public override bool ContentEquals(LantavoHotFolderPreset other)
            => other != null && GetType() == other.GetType() && FolderPath == other.FolderPath && TemplateId == other.TemplateId && DeleteAfterPrint == other.DeleteAfterPrint;

        public override bool CopyContentFrom(LantavoHotFolderPreset sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            FolderPath = sourceEntry.FolderPath;
            TemplateId = sourceEntry.TemplateId;
            DeleteAfterPrint = sourceEntry.DeleteAfterPrint;
            return true;
        }
    }

    /// <summary>
    /// A medium as the user sees it in the media setup.
    /// </summary>
    [DataContract]
    public class LantavoMediaPreset : LantavoListEntry<LantavoMediaPreset, LantavoPresetIconKey>
    {
        [DataMember] public long MediaId { get; set; }
        [DataMember] public string Creator { get; set; }
        [DataMember] public string LocalizationKey { get; set; }
        [DataMember] public int Order { get; set; }
        [DataMember] public bool IsInUse { get; set; }
        [DataMember] public string MediaTypeParameter { get; set; }
        [DataMember] public string MediaSubTypeParameter { get; set; }
        [DataMember] public LantavoMediaInfoSubset MediaInfoSubset { get; set; }

        /// <summary>A line for the trace: id, name and media.</summary>
        public string Trace() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} '{1}' media {2} ({3}/{4}) active={5} inUse={6}", Id, DisplayName, MediaId, MediaTypeParameter, MediaSubTypeParameter, IsActive, IsInUse);

        public override bool ValueEquals(LantavoMediaPreset other, bool ignoreId, bool ignoreIsActive)
            => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEquals(other);

        public override bool ContentEquals(LantavoMediaPreset other)
            => other != null && GetType() == other.GetType() && MediaId == other.MediaId && Creator == other.Creator
               && LocalizationKey == other.LocalizationKey && Order == other.Order && IsInUse == other.IsInUse
               && MediaTypeParameter == other.MediaTypeParameter && MediaSubTypeParameter == other.MediaSubTypeParameter;

        public override bool CopyContentFrom(LantavoMediaPreset sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            MediaId = sourceEntry.MediaId;
            Creator = sourceEntry.Creator;
            LocalizationKey = sourceEntry.LocalizationKey;
            Order = sourceEntry.Order;
            IsInUse = sourceEntry.IsInUse;
            MediaTypeParameter = sourceEntry.MediaTypeParameter;
            MediaSubTypeParameter = sourceEntry.MediaSubTypeParameter;
            MediaInfoSubset = sourceEntry.MediaInfoSubset;
            return true;
        }
    }

    /// <summary>
    /// An e-mail notification: when it is sent, to whom, with which text. The machine, job and
    /// metered notifications derive from it.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class LantavoNotificationEntry : LantavoListEntry<LantavoNotificationEntry, LantavoPresetIconKey>
    {
        public LantavoNotificationEntry()
        {
            Recipients = new List<string>();
        }

        static IEnumerable<Type> GetKnownTypes()
        {
            return new[]
            {
                typeof(PresetImportExport.LantavoMachineNotificationEntry),
                typeof(PresetImportExport.LantavoJobNotificationEntry),
                typeof(PresetImportExport.LantavoMeteredNotificationEntry),
            };
        }

        [DataMember] public List<string> Recipients { get; set; }

        /// <summary>The events this entry notifies of.</summary>
        [DataMember] public LantavoNotificationTypes Notifications { get; set; }
        [DataMember] public string Subject { get; set; }
        [DataMember] public string Text { get; set; }

        /// <summary>Whether the owner of the job gets the notification too.</summary>
        [DataMember] public bool IncludeJobOwner { get; set; }
        [DataMember] public string Trigger { get; set; }

        public override bool ValueEquals(LantavoNotificationEntry other, bool ignoreId, bool ignoreIsActive)
            => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEquals(other);

        public override bool ContentEquals(LantavoNotificationEntry other)
            => other != null && GetType() == other.GetType() && Notifications == other.Notifications && Subject == other.Subject && Text == other.Text && IncludeJobOwner == other.IncludeJobOwner
               && Trigger == other.Trigger && string.Join("\n", Recipients) == string.Join("\n", other.Recipients);

        public override bool CopyContentFrom(LantavoNotificationEntry sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            if (!ReferenceEquals(sourceEntry, this))
            {
                Recipients = new List<string>(sourceEntry.Recipients);
                Notifications = sourceEntry.Notifications;
                Subject = sourceEntry.Subject;
                Text = sourceEntry.Text;
                IncludeJobOwner = sourceEntry.IncludeJobOwner;
                Trigger = sourceEntry.Trigger;
            }
            return true;
        }
    }

    /// <summary>
    /// A placeholder a notification text may hold, e.g. the job name: a placeholder (its variable
    /// text goes into the message) for the notifications it can be used in.
    /// </summary>
    [DataContract]
    public class LantavoNotificationPlaceholder : LantavoPlaceholder
    {
        public LantavoNotificationPlaceholder()
        {
            IsVisible = true;
        }

        /// <summary>The notifications the placeholder can be used in.</summary>
        [DataMember] public LantavoNotificationTypes NotificationEvents { get; set; }

        public override bool ValueEquals(LantavoPlaceholder other, bool ignoreId, bool ignoreIsActive)
            => base.ValueEquals(other, ignoreId, ignoreIsActive) && NotificationEvents == (other as LantavoNotificationPlaceholder)?.NotificationEvents;

        public override bool ContentEquals(LantavoPlaceholder other)
            => base.ContentEquals(other) && NotificationEvents == ((LantavoNotificationPlaceholder)other).NotificationEvents;

        public override bool CopyContentFrom(LantavoPlaceholder sourceEntry, bool ignoreId)
        {
            if (!base.CopyContentFrom(sourceEntry, ignoreId)) return false;
            if (sourceEntry is LantavoNotificationPlaceholder notificationPlaceholder)
                NotificationEvents = notificationPlaceholder.NotificationEvents;
            return true;
        }
    }

    /// <summary>
    /// A font the server or the controller has installed.
    /// </summary>
    [DataContract]
    public class LantavoFontEntry : LantavoListEntry<LantavoFontEntry, LantavoPresetIconKey>
    {
        public const string RegularStyle = "Regular";

        [DataMember] public string FontFamily { get; set; }
        [DataMember] public string FontStyle { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public LantavoFontSource FontSource { get; set; }

        /// <summary>The name stamps use for the font: its family.</summary>
        public string Name => FontFamily;

        /// <summary>
        /// Splits a PostScript font name such as "Helvetica-Bold" into family and style; a name
        /// without a style gets the regular style. Item1 is false for a name without a family.
        /// </summary>
        public static Tuple<bool, string, string> ParseFontString(string fontName)
        {
            if (string.IsNullOrWhiteSpace(fontName))
            {
                return Tuple.Create(false, (string)null, (string)null);
            }
            var name = fontName.Trim();
            var separator = name.LastIndexOf('-');
            var family = separator < 0 ? name : name.Substring(0, separator);
            var style = separator < 0 || separator == name.Length - 1 ? RegularStyle : name.Substring(separator + 1);
            if (family.Length == 0)
            {
                return Tuple.Create(false, (string)null, (string)null);
            }
            return Tuple.Create(true, family, style);
        }

        /// <summary>
        /// Family and style compared without case; a missing style counts as regular.
        /// </summary>
        public static bool IsFontIdentical(LantavoFontEntry fontEntry, string fontFamily, string fontStyle)
        {
            if (fontEntry == null)
            {
                return false;
            }
            var entryStyle = string.IsNullOrEmpty(fontEntry.FontStyle) ? RegularStyle : fontEntry.FontStyle;
            var style = string.IsNullOrEmpty(fontStyle) ? RegularStyle : fontStyle;
            return string.Equals(fontEntry.FontFamily, fontFamily, StringComparison.OrdinalIgnoreCase)
                && string.Equals(entryStyle, style, StringComparison.OrdinalIgnoreCase);
        }

        public override bool ValueEquals(LantavoFontEntry other, bool ignoreId, bool ignoreIsActive)
            => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEquals(other);

        public override bool ContentEquals(LantavoFontEntry other)
            => other != null && GetType() == other.GetType() && FontFamily == other.FontFamily && FontStyle == other.FontStyle
               && FileName == other.FileName && FontSource == other.FontSource;

        public override bool CopyContentFrom(LantavoFontEntry sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            FontFamily = sourceEntry.FontFamily;
            FontStyle = sourceEntry.FontStyle;
            FileName = sourceEntry.FileName;
            FontSource = sourceEntry.FontSource;
            return true;
        }
    }

    /// <summary>
    /// An image on the server, e.g. for stamps.
    /// </summary>
    [DataContract]
    public class LantavoImageEntry : LantavoListEntry<LantavoImageEntry, LantavoPresetIconKey>
    {
        /// <summary>Path of the image relative to the server's image folder.</summary>
        [DataMember] public string RelativeFileName { get; set; }
        [DataMember] public string Checksum { get; set; }
        [DataMember] public long FileSize { get; set; }

        public override bool ValueEquals(LantavoImageEntry other, bool ignoreId, bool ignoreIsActive)
            => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEquals(other);

        public override bool ContentEquals(LantavoImageEntry other)
            => other != null && GetType() == other.GetType() && RelativeFileName == other.RelativeFileName && Checksum == other.Checksum && FileSize == other.FileSize;

        public override bool CopyContentFrom(LantavoImageEntry sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            RelativeFileName = sourceEntry.RelativeFileName;
            Checksum = sourceEntry.Checksum;
            FileSize = sourceEntry.FileSize;
            return true;
        }
    }

    /// <summary>
    /// An ICC colour profile on the server.
    /// </summary>
    [DataContract]
    public class LantavoColorProfile : LantavoListEntry<LantavoColorProfile, LantavoPresetIconKey>
    {
        [DataMember] public string FileName { get; set; }

        /// <summary>The colour space of the input the profile is for.</summary>
        [DataMember] public LantavoColorManagementColorSpace InputColorManagementColorSpace { get; set; }

        public override bool ValueEquals(LantavoColorProfile other, bool ignoreId, bool ignoreIsActive)
            => ValueEqualsBase(other, ignoreId, ignoreIsActive) && ContentEquals(other);

        public override bool ContentEquals(LantavoColorProfile other)
            => other != null && GetType() == other.GetType() && FileName == other.FileName && InputColorManagementColorSpace == other.InputColorManagementColorSpace;

        public override bool CopyContentFrom(LantavoColorProfile sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            FileName = sourceEntry.FileName;
            InputColorManagementColorSpace = sourceEntry.InputColorManagementColorSpace;
            return true;
        }
    }
}
