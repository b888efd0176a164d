/*
 * Holds the colour-management values of a print quality setting as data-contract properties, each
 * kept in a backing field and assigned through the base SetField. Profile ids start at -1 and the
 * rendering intent starts at Perceptual. CopyContentFrom and ValueEqualizeTo copy every value from
 * another instance through the property setters. ContentEquals and ValueEquals compare two
 * instances, and when a colour space is given, only the profiles of that space are compared.
 */
using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Colour management (ICC profiles and rendering intent) of a print quality setting.</summary>
    [DataContract(IsReference = true)]
    public class LantavoIccSetting : LantavoSettingBase
    {
        private LantavoRenderingIntent _renderingIntent = LantavoRenderingIntent.Perceptual;
        private int _rgbInputProfileId = -1;
        private int _cmykInputProfileId = -1;
        private int _greyProfileId = -1;
        private int _labProfileId = -1;
        private bool _rgbUseEmbeddedProfile;
        private bool _cmykUseEmbeddedProfile;
        private bool _disableColorManagementForDeviceCmyk;
        private bool _enableOverprint;
        private bool _useFastColor;
        private bool _useX3Profile;

        [DataMember] public LantavoRenderingIntent RenderingIntent { get => _renderingIntent; set => SetField(ref _renderingIntent, value); }
        [DataMember] public int RgbInputProfileId { get => _rgbInputProfileId; set => SetField(ref _rgbInputProfileId, value); }
        [DataMember] public int CmykInputProfileId { get => _cmykInputProfileId; set => SetField(ref _cmykInputProfileId, value); }
        [DataMember] public int GreyProfileId { get => _greyProfileId; set => SetField(ref _greyProfileId, value); }
        [DataMember] public int LabProfileId { get => _labProfileId; set => SetField(ref _labProfileId, value); }
        [DataMember] public bool RgbUseEmbeddedProfile { get => _rgbUseEmbeddedProfile; set => SetField(ref _rgbUseEmbeddedProfile, value); }
        [DataMember] public bool CmykUseEmbeddedProfile { get => _cmykUseEmbeddedProfile; set => SetField(ref _cmykUseEmbeddedProfile, value); }
        [DataMember] public bool DisableColorManagementForDeviceCmyk { get => _disableColorManagementForDeviceCmyk; set => SetField(ref _disableColorManagementForDeviceCmyk, value); }
        [DataMember] public bool EnableOverprint { get => _enableOverprint; set => SetField(ref _enableOverprint, value); }
        [DataMember] public bool UseFastColor { get => _useFastColor; set => SetField(ref _useFastColor, value); }
        [DataMember] public bool UseX3Profile { get => _useX3Profile; set => SetField(ref _useX3Profile, value); }

        public void CopyContentFrom(LantavoIccSetting other)
        {
            // A null source throws before any value is written, so a failed call leaves this
            // instance unchanged.
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Each value goes through its property setter rather than its field, so every copied
            // value passes through SetField just as a caller's assignment would.
            RenderingIntent = other.RenderingIntent;
            RgbInputProfileId = other.RgbInputProfileId;
            CmykInputProfileId = other.CmykInputProfileId;
            GreyProfileId = other.GreyProfileId;
            LabProfileId = other.LabProfileId;
            RgbUseEmbeddedProfile = other.RgbUseEmbeddedProfile;
            CmykUseEmbeddedProfile = other.CmykUseEmbeddedProfile;
            DisableColorManagementForDeviceCmyk = other.DisableColorManagementForDeviceCmyk;
            EnableOverprint = other.EnableOverprint;
            UseFastColor = other.UseFastColor;
            UseX3Profile = other.UseX3Profile;
        }

        /// <summary>
        /// Copies every value exactly as CopyContentFrom does; the action argument is not passed
        /// on.
        /// </summary>
        public void ValueEqualizeTo(LantavoIccSetting other, Action<object> actionWhenRemoved) => CopyContentFrom(other);

        /// <summary>
        /// Calls ContentEquals with no colour space, so all four profile ids and both
        /// embedded-profile switches are compared. The ignoreId argument has no effect on the
        /// result.
        /// </summary>
        public bool ValueEquals(LantavoIccSetting other, bool ignoreId) => ContentEquals(other, null);

        /// <summary>
        /// Equal settings. With a colour space only the input profile of that space counts (besides
        /// the intent and the switches); without one all profiles count.
        /// </summary>
        public bool ContentEquals(LantavoIccSetting other, LantavoColorManagementColorSpace? colorSpace)
        {
            // A null other is never equal. The ReferenceEquals check lets an instance match itself
            // without comparing any values.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The intent and the four switches count for every colour space. The RGB and CMYK
            // pairs below combine each input profile id with its own embedded-profile flag.
            var equal = RenderingIntent == other.RenderingIntent
                        && DisableColorManagementForDeviceCmyk == other.DisableColorManagementForDeviceCmyk
                        && EnableOverprint == other.EnableOverprint
                        && UseFastColor == other.UseFastColor
                        && UseX3Profile == other.UseX3Profile;
            var rgb = RgbInputProfileId == other.RgbInputProfileId && RgbUseEmbeddedProfile == other.RgbUseEmbeddedProfile;
            var cmyk = CmykInputProfileId == other.CmykInputProfileId && CmykUseEmbeddedProfile == other.CmykUseEmbeddedProfile;
            // Example: two settings differ only in CmykInputProfileId (3 against 5). With Rgb this
            // returns true; with Cmyk, CmykExtended or null it returns false.
            switch (colorSpace)
            {
                case LantavoColorManagementColorSpace.Rgb:
                    return equal && rgb;
                case LantavoColorManagementColorSpace.Cmyk:
                // CmykExtended is compared exactly like Cmyk.
                case LantavoColorManagementColorSpace.CmykExtended:
                    return equal && cmyk;
                case LantavoColorManagementColorSpace.Lab:
                    // For Lab only the Lab profile id is added, so differing RGB, CMYK and grey
                    // profiles are ignored.
                    return equal && LabProfileId == other.LabProfileId;
                default:
                    // A null colour space, or any value not listed above, compares all profiles.
                    // This is the only case in which GreyProfileId counts.
                    return equal && rgb && cmyk && GreyProfileId == other.GreyProfileId && LabProfileId == other.LabProfileId;
            }
        }
    }
}
