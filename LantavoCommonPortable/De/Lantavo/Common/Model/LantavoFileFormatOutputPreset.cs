/*
 * Pairs a list entry with a file format output setting and keeps the entry's IconKey in step with
 * the setting's ImageDataFormat. Every constructor, and the deserialization callback, attaches
 * Setting_PropertyChanged to the setting, which reruns UpdateIconKey when the format changes.
 * ContentEquals compares runtime type, UserSid and setting content, while ValueEquals compares the
 * base values, IconKey, UserSid and setting values. CopyContentFrom copies the base part, the icon
 * and the setting values.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

using De.Lantavo.Common;

namespace De.Lantavo.Common.Model
{
    [DataContract]
    public class LantavoFileFormatOutputPreset : LantavoListEntry<LantavoFileFormatOutputPreset, LantavoOutputFileTypeIconKey>
    {
        #region Public functionality

        /// <summary>
        /// The private setter is used only by constructors and deserialization. Copies update the
        /// setting in place through UpdateFrom, so the attached handler stays valid.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputSetting Setting { get; private set; }

        public LantavoFileFormatOutputPreset()
            : base()
        {
            this.Setting = new LantavoFileFormatOutputSetting();
            this.UpdateIconKey();
            // The subscription is made in the constructors and, as DataContractSerializer
            // deserialization runs none of them, also in the deserialization callback.
            this.Setting.PropertyChanged += Setting_PropertyChanged;
        }

        /// <summary>
        /// Keeps the given setting instance itself, so changes made through any reference to it
        /// also update this preset's icon.
        /// </summary>
        public LantavoFileFormatOutputPreset(LantavoFileFormatOutputSetting sourceEntry)
            : base()
        {
            if (sourceEntry == null)
            {
                throw new ArgumentNullException(nameof(sourceEntry));
            }
            this.Setting = sourceEntry;
            this.UpdateIconKey();
            this.Setting.PropertyChanged += Setting_PropertyChanged;
        }

        /// <summary>
        /// Copy constructor that makes its own setting and copies the values into it, so the two
        /// presets never share one setting object.
        /// </summary>
        public LantavoFileFormatOutputPreset(LantavoFileFormatOutputPreset sourceEntry)
            : base()
        {
            if (sourceEntry == null)
            {
                throw new ArgumentNullException(nameof(sourceEntry));
            }

            this.Setting = new LantavoFileFormatOutputSetting();
            this.Setting.UpdateFrom(sourceEntry.Setting);

            this.UpdateIconKey();
            this.Setting.PropertyChanged += Setting_PropertyChanged;
        }

        /// <summary>
        /// Setting can be null if the serialized data lacks it; then nothing is attached.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedAttachSettingHandler(StreamingContext context)
        {
            if (this.Setting != null)
            {
                this.Setting.PropertyChanged += Setting_PropertyChanged;
            }
        }

        /// <summary>
        /// Ignores the base values and IconKey; presets of different runtime types are never equal.
        /// </summary>
        public override bool ContentEquals(LantavoFileFormatOutputPreset other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == (object)other)
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            if (this.UserSid != other.UserSid)
            {
                return false;
            }

            return this.Setting.ContentEquals(other.Setting,
                                              ConfirmOnSubmissionHandling.Equality);
        }

        /// <summary>
        /// Stops without changes when the base copy reports false. IconKey is copied first, and if
        /// ImageDataFormat changes during UpdateFrom the handler recomputes the icon from the new
        /// setting.
        /// </summary>
        public override bool CopyContentFrom(LantavoFileFormatOutputPreset sourceEntry, bool ignoreId)
        {
            if (this.CopyContentFromBase(sourceEntry: sourceEntry, ignoreId: ignoreId) == false)
            {
                return false;
            }

            this.IconKey = sourceEntry.IconKey;
            this.Setting.UpdateFrom(sourceEntry.Setting);
            return true;
        }

        /// <summary>
        /// The base comparison, honoring ignoreId and ignoreIsActive, comes first, then the icon,
        /// UserSid and setting values.
        /// </summary>
        public override bool ValueEquals(LantavoFileFormatOutputPreset other, bool ignoreId, bool ignoreIsActive)
        {
            if (this.ValueEqualsBase(other: other, ignoreId: ignoreId, ignoreIsActive: ignoreIsActive) == false)
            {
                return false;
            }

            if (this.IconKey != other.IconKey)
            {
                return false;
            }

            if (this.UserSid != other.UserSid)
            {
                return false;
            }

            return this.Setting.ValueEquals(other.Setting);
        }

        public override string ToString()
        {
            return string.Format(provider: CultureInfo.InvariantCulture,
                                 format: "{0}, FileFormatSetting=({1})",
                                 arg0: base.ToString(),
                                 arg1: this.Setting.ToString());
        }

        #endregion Public functionality

        #region Event handling

        /// <summary>
        /// Only ImageDataFormat affects the icon, so other setting changes are ignored; errors are
        /// traced, not rethrown.
        /// </summary>
        void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoFileFormatOutputSetting.ImageDataFormat))
                {
                    this.UpdateIconKey();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion Event handling

        #region Protected & Private functionality

        private void UpdateIconKey()
        {
            // This local has the same name as the IconKey property and is written to the property
            // once, at the end.
            LantavoOutputFileTypeIconKey IconKey;

            switch (this.Setting.ImageDataFormat)
            {
                case LantavoImageDataOutputFormat.JPEG:
                    IconKey = LantavoOutputFileTypeIconKey.Jpeg;
                    break;

                case LantavoImageDataOutputFormat.PDF:
                    IconKey = LantavoOutputFileTypeIconKey.Pdf;
                    break;

                case LantavoImageDataOutputFormat.PNG:
                    IconKey = LantavoOutputFileTypeIconKey.Png;
                    break;

                case LantavoImageDataOutputFormat.TIFF:
                    IconKey = LantavoOutputFileTypeIconKey.Tiff;
                    break;

                case LantavoImageDataOutputFormat.XML:
                    IconKey = LantavoOutputFileTypeIconKey.Xml;
                    break;

                case LantavoImageDataOutputFormat.XPS:
                    IconKey = LantavoOutputFileTypeIconKey.Xps;
                    break;

                // Any format value not listed above maps to Unknown.
                default:
                    IconKey = LantavoOutputFileTypeIconKey.Unknown;
                    break;
            }

            this.IconKey = IconKey;
        }

        #endregion Protected & Private functionality
    }
}
