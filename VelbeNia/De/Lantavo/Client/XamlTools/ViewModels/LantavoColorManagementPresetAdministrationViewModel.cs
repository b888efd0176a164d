/*
 * Edits one color-management setting: RGB and CMYK input profiles, optional Lab and grey profiles,
 * a rendering intent and several flags. Data comes in from built-in defaults or from a
 * LantavoIccSetting, whose profile ids are resolved against the provider's active entries.
 * CopyDataFromViewModelToItem stores ids back. The RGB and CMYK choice lists are rebuilt from the
 * provider's active entries at construction and on each change to that list, until Cleanup
 * detaches. Each flag keeps a nullable backing field, so CheckInput can tell a flag never set from
 * one set to false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public class LantavoColorManagementPresetAdministrationViewModel : LantavoControlViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies the active profiles for both the choice lists and the id lookups. The
        /// constructor requires it.
        /// </summary>
        readonly ILantavoColorProfileProvider _colorProfileProvider;

        #region RgbInputProfile

        /// <summary>
        /// Options for RgbInputProfile: active entries whose input color space is RGB.
        /// </summary>
        public ObservableCollection<LantavoColorProfile> RgbInputProfiles { get; }

        public const string RgbInputProfilePropertyName = "RgbInputProfile";
        private LantavoColorProfile _rgbInputProfile;

        public LantavoColorProfile RgbInputProfile
        {
            get
            {
                return this._rgbInputProfile;
            }
            set
            {
                // Equality is by reference, so assigning another instance with the same Id still
                // counts as a change and notifies.
                if (!ReferenceEquals(this._rgbInputProfile, value))
                {
                    this._rgbInputProfile = value;
                    OnPropertyChanged(RgbInputProfilePropertyName);
                }
            }
        }
        #endregion // RgbInputProfile

        #region CmykInputProfile

        /// <summary>
        /// Options for CmykInputProfile, limited to the CMYK input color space.
        /// </summary>
        public ObservableCollection<LantavoColorProfile> CmykInputProfiles { get; }

        public const string CmykInputProfilePropertyName = "CmykInputProfile";
        private LantavoColorProfile _cmykInputProfile;

        public LantavoColorProfile CmykInputProfile
        {
            get
            {
                return this._cmykInputProfile;
            }
            set
            {
                if (!ReferenceEquals(this._cmykInputProfile, value))
                {
                    this._cmykInputProfile = value;
                    OnPropertyChanged(CmykInputProfilePropertyName);
                }
            }
        }
        #endregion // CmykInputProfile

        #region LabProfile

        /// <summary>
        /// Set from an item or by binding. CheckInput does not require it, and the defaults leave
        /// it unchanged.
        /// </summary>
        public const string LabProfilePropertyName = "LabProfile";
        private LantavoColorProfile _labProfile;

        public LantavoColorProfile LabProfile
        {
            get
            {
                return this._labProfile;
            }
            set
            {
                if (!ReferenceEquals(this._labProfile, value))
                {
                    this._labProfile = value;
                    OnPropertyChanged(LabProfilePropertyName);
                }
            }
        }
        #endregion // LabProfile

        #region GreyProfile

        /// <summary>
        /// Like LabProfile, this is optional for CheckInput and untouched by the defaults.
        /// </summary>
        public const string GreyProfilePropertyName = "GreyProfile";
        private LantavoColorProfile _greyProfile;

        public LantavoColorProfile GreyProfile
        {
            get
            {
                return this._greyProfile;
            }
            set
            {
                if (!ReferenceEquals(this._greyProfile, value))
                {
                    this._greyProfile = value;
                    OnPropertyChanged(GreyProfilePropertyName);
                }
            }
        }
        #endregion // GreyProfile

        #region RgbUseEmbeddedProfile

        /// <summary>
        /// Reads false while unset, but CheckInput tests the backing field. An unset flag therefore
        /// fails validation even though the property shows false.
        /// </summary>
        public bool RgbUseEmbeddedProfile
        {
            get
            {
                return this._rgbUseEmbeddedProfile ?? false;
            }
            set
            {
                // A bool? compared with a bool: null != false is true, so the first assignment of
                // false stores it and notifies. After that, CheckInput accepts the flag.
                if (this._rgbUseEmbeddedProfile != value)
                {
                    this._rgbUseEmbeddedProfile = value;
                    OnPropertyChanged(RgbUseEmbeddedProfilePropertyName);
                }
            }
        }

        public const string RgbUseEmbeddedProfilePropertyName = "RgbUseEmbeddedProfile";
        /// <summary>
        /// null means never set since construction.
        /// </summary>
        private bool? _rgbUseEmbeddedProfile;
        #endregion // RgbUseEmbeddedProfile

        #region CmykUseEmbeddedProfile

        public bool CmykUseEmbeddedProfile
        {
            get
            {
                return this._cmykUseEmbeddedProfile ?? false;
            }
            set
            {
                if (this._cmykUseEmbeddedProfile != value)
                {
                    this._cmykUseEmbeddedProfile = value;
                    OnPropertyChanged(CmykUseEmbeddedProfilePropertyName);
                }
            }
        }

        public const string CmykUseEmbeddedProfilePropertyName = "CmykUseEmbeddedProfile";
        private bool? _cmykUseEmbeddedProfile;
        #endregion // CmykUseEmbeddedProfile

        #region RenderingIntent

        /// <summary>
        /// None is not among the choices offered, so a user cannot pick the value CheckInput
        /// rejects.
        /// </summary>
        public IEnumerable<LantavoRenderingIntent> RenderingIntents { get; }

        public LantavoRenderingIntent RenderingIntent
        {
            get
            {
                return this._renderingIntent;
            }
            set
            {
                if (this._renderingIntent != value)
                {
                    this._renderingIntent = value;
                    this.OnPropertyChanged(RenderingIntentPropertyName);
                }
            }
        }

        public const string RenderingIntentPropertyName = "RenderingIntent";
        private LantavoRenderingIntent _renderingIntent;
        #endregion // RenderingIntent

        #region UseX3Profile

        /// <summary>
        /// Null reads as false, as with the other flags. CheckInput ignores this flag, as well as
        /// UseFastColor, DisableColorManagementForDeviceCmyk and EnableOverprint.
        /// </summary>
        public bool UseX3Profile
        {
            get
            {
                return this._useX3Profile ?? false;
            }
            set
            {
                if (this._useX3Profile != value)
                {
                    this._useX3Profile = value;
                    this.OnPropertyChanged(UseX3ProfilePropertyName);
                }
            }
        }

        public const string UseX3ProfilePropertyName = "UseX3Profile";
        private bool? _useX3Profile;
        #endregion // UseX3Profile

        #region UseFastColor

        public bool UseFastColor
        {
            get
            {
                return this._useFastColor ?? false;
            }
            set
            {
                if (this._useFastColor != value)
                {
                    this._useFastColor = value;
                    this.OnPropertyChanged(UseFastColorPropertyName);
                }
            }
        }

        public const string UseFastColorPropertyName = "UseFastColor";
        private bool? _useFastColor;
        #endregion // UseFastColor

        #region DisableColorManagementForDeviceCmyk

        public bool DisableColorManagementForDeviceCmyk
        {
            get
            {
                return this._disableColorManagementForDeviceCmyk ?? false;
            }
            set
            {
                if (this._disableColorManagementForDeviceCmyk != value)
                {
                    this._disableColorManagementForDeviceCmyk = value;
                    this.OnPropertyChanged(DisableColorManagementForDeviceCmykPropertyName);
                }
            }
        }

        public const string DisableColorManagementForDeviceCmykPropertyName = "DisableColorManagementForDeviceCmyk";
        private bool? _disableColorManagementForDeviceCmyk;
        #endregion // DisableColorManagementForDeviceCmyk

        #region EnableOverprint

        public bool EnableOverprint
        {
            get
            {
                return this._enableOverprint ?? false;
            }
            set
            {
                if (this._enableOverprint != value)
                {
                    this._enableOverprint = value;
                    this.OnPropertyChanged(EnableOverprintPropertyName);
                }
            }
        }

        public const string EnableOverprintPropertyName = "EnableOverprint";
        private bool? _enableOverprint;
        #endregion // EnableOverprint

        #endregion // Fields

        #region Constructor

        public LantavoColorManagementPresetAdministrationViewModel(ILantavoColorProfileProvider colorProfileProvider)
        {
            if (colorProfileProvider == null)
                throw new ArgumentNullException(nameof(colorProfileProvider));

            this._colorProfileProvider = colorProfileProvider;

            // Start state: no profiles, flags unset and intent None. CheckInput fails until
            // defaults or an item are copied in.
            this._rgbInputProfile = null;
            this._cmykInputProfile = null;
            this._rgbUseEmbeddedProfile = null;
            this._cmykUseEmbeddedProfile = null;
            this._renderingIntent = LantavoRenderingIntent.None;

            this.CmykInputProfiles = new ObservableCollection<LantavoColorProfile>();
            this.RgbInputProfiles = new ObservableCollection<LantavoColorProfile>();
            this.RenderingIntents = new List<LantavoRenderingIntent>
            {
                LantavoRenderingIntent.Relative,
                LantavoRenderingIntent.Saturation,
                LantavoRenderingIntent.Perceptual,
                LantavoRenderingIntent.Absolute
            };

            ((INotifyCollectionChanged)this._colorProfileProvider.ActiveListEntries).CollectionChanged += ProfileProviderActiveListEntries_CollectionChanged;
            // ActiveListEntries must implement INotifyCollectionChanged, because the cast used for
            // the subscription throws InvalidCastException otherwise. The lists are filled after
            // subscribing, so they start populated.
            this.RefreshColorProfileLists();
        }
        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Picks the first active RGB profile and the first active CMYK profile, or null if the
        /// provider has none for a space, in which case CheckInput still fails. Lab and grey keep
        /// their current values. Both embedded flags become true and the intent becomes Perceptual,
        /// which satisfies the remaining CheckInput conditions.
        /// </summary>
        public void CopyDataFromDefaultToViewModel()
        {
            this.RgbInputProfile = this._colorProfileProvider.ActiveListEntries
                .FirstOrDefault(x => x.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Rgb);
            this.CmykInputProfile = this._colorProfileProvider.ActiveListEntries
                .FirstOrDefault(x => x.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Cmyk);
            this.RgbUseEmbeddedProfile = true;
            this.CmykUseEmbeddedProfile = true;
            this.RenderingIntent = LantavoRenderingIntent.Perceptual;
            this.UseX3Profile = false;
            this.UseFastColor = false;
            this.DisableColorManagementForDeviceCmyk = true;
            this.EnableOverprint = true;
        }

        /// <summary>
        /// Each stored id is resolved through FindActiveListEntryById, so the selections are the
        /// provider's own instances, which fits the reference-based setters. A null setting throws.
        /// </summary>
        public void CopyDataFromItemToViewModel(LantavoIccSetting iccSetting)
        {
            if (iccSetting == null)
                throw new ArgumentNullException(nameof(iccSetting));

            this.RgbInputProfile = this._colorProfileProvider.FindActiveListEntryById(iccSetting.RgbInputProfileId);
            this.CmykInputProfile = this._colorProfileProvider.FindActiveListEntryById(iccSetting.CmykInputProfileId);
            this.LabProfile = this._colorProfileProvider.FindActiveListEntryById(iccSetting.LabProfileId);
            this.GreyProfile = this._colorProfileProvider.FindActiveListEntryById(iccSetting.GreyProfileId);
            // Assigning the item's plain bools leaves every backing field non-null, so a loaded
            // item always meets the embedded-flag part of CheckInput.
            this.RgbUseEmbeddedProfile = iccSetting.RgbUseEmbeddedProfile;
            this.CmykUseEmbeddedProfile = iccSetting.CmykUseEmbeddedProfile;
            this.RenderingIntent = iccSetting.RenderingIntent;
            this.UseX3Profile = iccSetting.UseX3Profile;
            this.UseFastColor = iccSetting.UseFastColor;
            this.DisableColorManagementForDeviceCmyk = iccSetting.DisableColorManagementForDeviceCmyk;
            this.EnableOverprint = iccSetting.EnableOverprint;
        }

        public void CopyDataFromViewModelToItem(LantavoIccSetting iccSetting)
        {
            if (iccSetting == null)
                throw new ArgumentNullException(nameof(iccSetting));

            // A missing profile is stored as id -1: no Lab profile gives LabProfileId = -1, and
            // loading that item passes -1 back to FindActiveListEntryById.
            iccSetting.RgbInputProfileId = this.RgbInputProfile?.Id ?? -1;
            iccSetting.CmykInputProfileId = this.CmykInputProfile?.Id ?? -1;
            iccSetting.LabProfileId = this.LabProfile?.Id ?? -1;
            iccSetting.GreyProfileId = this.GreyProfile?.Id ?? -1;
            // Flags are read through the properties, so a flag never set is saved as false.
            iccSetting.RgbUseEmbeddedProfile = this.RgbUseEmbeddedProfile;
            iccSetting.CmykUseEmbeddedProfile = this.CmykUseEmbeddedProfile;
            iccSetting.RenderingIntent = this.RenderingIntent;
            iccSetting.UseX3Profile = this.UseX3Profile;
            iccSetting.UseFastColor = this.UseFastColor;
            iccSetting.DisableColorManagementForDeviceCmyk = this.DisableColorManagementForDeviceCmyk;
            iccSetting.EnableOverprint = this.EnableOverprint;
        }

        public bool CheckInput()
        {
            // Requires an intent other than None, both input profiles, and both embedded flags
            // explicitly set. Lab, grey and the other flags are not checked. Right after
            // construction the result is false, because the intent is None.
            return (RenderingIntent != LantavoRenderingIntent.None) && (RgbInputProfile != null) && (CmykInputProfile != null) &&
                (this._rgbUseEmbeddedProfile != null) && (this._cmykUseEmbeddedProfile != null);
        }

        /// <summary>Stops following the profile provider's list, which outlives the editor.</summary>
        public override void Cleanup()
        {
            ((INotifyCollectionChanged)this._colorProfileProvider.ActiveListEntries).CollectionChanged -= ProfileProviderActiveListEntries_CollectionChanged;
            base.Cleanup();
        }
        #endregion // Methods

        #region Private Methods

        /// <summary>
        /// Only the choice lists are rebuilt; the current RgbInputProfile and CmykInputProfile
        /// references stay as they are.
        /// </summary>
        void RefreshColorProfileLists()
        {
            LantavoNewTools.ClearAndAdd(
                this.RgbInputProfiles,
                this._colorProfileProvider.ActiveListEntries.Where(x => x.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Rgb));
            LantavoNewTools.ClearAndAdd(
                this.CmykInputProfiles,
                this._colorProfileProvider.ActiveListEntries.Where(x => x.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Cmyk));
        }

        /// <summary>
        /// Every kind of change (add, remove, replace, move or reset) rebuilds both lists in full.
        /// </summary>
        private void ProfileProviderActiveListEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RefreshColorProfileLists();
        }
        #endregion // Private Methods
    }
}
