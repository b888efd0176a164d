/*
 * Drives a preview window for job areas: it keeps the list of areas and one selected area, filled
 * from messenger messages whose job type matches the subclass. When the selected area changes, the
 * code moves its change subscriptions from the old area to the new one, recomputes the roll
 * margins, runs the file-format and missing-font checks, and rebuilds the print quality, stamp,
 * HPGL and PostScript setting objects shown in the preview. Its own PropertyChanged handler keeps
 * the derived state in step: setting changes refresh the IsSet flags and gamut-warning
 * availability, and filter toggles are written to the client setting, whose changes flow back into
 * the toggles. Preset changes on the area reach async handlers that wait a short delay before
 * rebuilding. Cleanup must be called to detach every handler and the messenger registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.Common.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using De.Lantavo.Client.Common.Views;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Subclasses supply JobType, which decides which preview messages this instance accepts;
    /// everything else about selection, settings display and roll margins is handled here.
    /// </summary>
    public abstract class LantavoAreaPreviewViewModelBase : LantavoWindowViewModel
    {
        #region private fields

        /// <summary>
        /// Read in the constructor to seed the filter toggles, written by UpdateClientSetting, and
        /// watched through its PropertyChanged event until Cleanup.
        /// </summary>
        private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;
        /// <summary>
        /// Only its HostPrinter changes are observed; they set ColorSupport.
        /// </summary>
        private readonly ILantavoTargetController _targetController;
        /// <summary>
        /// The three command fields are created on first access of their properties and then
        /// reused.
        /// </summary>
        private RelayCommand _zoomOneToOneCommand;
        private RelayCommand _refreshCommand;
        private RelayCommand _zoomToFitCommand;
        /// <summary>
        /// Assigned only through the SelectedJobArea setter, so the event subscriptions always
        /// follow the current area.
        /// </summary>
        private LantavoJobArea _selectedJobArea;
        /// <summary>
        /// Margins beside the image on the roll, in the same units as the media size X and the
        /// output image width, computed by AdjustRollSpaces.
        /// </summary>
        private double _rollSpaceLeft;
        private double _rollSpaceRight;
        private bool _rollSpacesValid;
        /// <summary>
        /// Setting objects shown by the preview; a null value means the area has no such setting,
        /// and the matching IsSet flag turns false.
        /// </summary>
        private LantavoPrintQualitySetting _currentPrintQualitySetting;
        private LantavoStampSetting _currentStampSetting;
        private LantavoHpglSetting _currentHpglSetting;
        private LantavoPsSetting _currentPsSetting;
        private LantavoScanQualitySetting _currentScanQualitySetting;
        /// <summary>
        /// Stays at this default until an area is selected; UpdateSettingObjects leaves the last
        /// rotation in place when the selection becomes null.
        /// </summary>
        private LantavoRotation _currentRotation = LantavoRotation.Create0;

        /// <summary>
        /// Empty means no page is selected or the display string could not be built.
        /// </summary>
        private string _selectedJobPageDisplayName = string.Empty;
        /// <summary>
        /// 1.0 is the one-to-one zoom that ZoomOneToOneCommand restores.
        /// </summary>
        private double _zoomLevel = 1.0;

        /// <summary>
        /// These true defaults are overwritten in the constructor from the client setting, except
        /// _useAutoUpdate, which keeps its default.
        /// </summary>
        private bool _usePrintQualitySetting = true;
        private bool _useStampSetting = true;
        private bool _useHpglSetting = true;
        private bool _usePsSetting = true;
        private bool _useScanQualitySetting = true;
        private bool _useScannerIcc = true;
        private bool _useAutoUpdate = true;

        /// <summary>
        /// These two flags are only stored and reported here; no code in this class reacts to them.
        /// </summary>
        private bool _showNavigationWindow = true;
        private bool _showAoiIsAvailable = true;

        #endregion

        #region public fields

        #endregion

        #region construction and destruction

        /// <summary>
        /// Throws ArgumentNullException for either null argument; the cast of ClientSetting to
        /// LantavoClientSetting throws if the setting has another type.
        /// </summary>
        protected LantavoAreaPreviewViewModelBase(ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoTargetController targetController) : base(false)
        {
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException("clientSettingController");
            _targetController = targetController ?? throw new ArgumentNullException("targetController");

            // register at the messenger center to provide LantavoJobArea-preview-messages
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LantavoAreaPreviewMessageObject>(this, HandleMessageObject);

            // register at PropertyChanged of self
            PropertyChanged += This_PropertyChanged;

            // register at the PropertyChanged event of the client setting:
            ((LantavoClientSetting)_clientSettingController.ClientSetting).PropertyChanged += ClientSetting_PropertyChanged;
            // The fields are set directly, not through the properties, so no PropertyChanged is
            // raised and This_PropertyChanged does not write the same values straight back to the
            // client setting.
            _usePrintQualitySetting = _clientSettingController.ClientSetting.UsePrintQualityFilter;
            _useStampSetting = _clientSettingController.ClientSetting.UseStampFilter;
            _useHpglSetting = _clientSettingController.ClientSetting.UseHpglFilter;
            _usePsSetting = _clientSettingController.ClientSetting.UsePsFilter;
            _useScannerIcc = _clientSettingController.ClientSetting.UseScannerIcc;
            _useScanQualitySetting = _clientSettingController.ClientSetting.UseScanQualityFilter;

            // register at the PropertyChanged event of the target controller:
            _targetController.PropertyChanged += TargetController_PropertyChanged;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Every qualifying change schedules its own rebuild 100 ms later; several quick changes
        /// give several rebuilds rather than one merged call.
        /// </summary>
        protected static readonly TimeSpan DELAY_AFTER_UNITARY_PROPERTY_CHANGED = TimeSpan.FromMilliseconds(100.0);

        public RelayCommand ZoomOneToOneCommand
        {
            // Setting ZoomLevel runs This_PropertyChanged, which rebuilds the page display name
            // with the new zoom; errors are traced and not rethrown.
            get { return _zoomOneToOneCommand ?? (_zoomOneToOneCommand = new RelayCommand(() => { try { this.ZoomLevel = 1.0; } catch (Exception ex) { LantavoTracer.TraceException(ex); } return; })); }
        }

        public RelayCommand RefreshCommand
        {
            // Rebuilds the setting objects first; the refresh message goes out only when
            // auto-update is off, so with UseAutoUpdate true this command only rebuilds the
            // settings.
            get { return _refreshCommand ?? (_refreshCommand = new RelayCommand(() => { try { UpdateSettingObjects(); if (!this.UseAutoUpdate) { GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new LantavoPreviewRefreshMessageObject()); } } catch (Exception ex) { LantavoTracer.TraceException(ex); } return; })); }
        }

        public RelayCommand ZoomToFitCommand
        {
            // Sends the zoom-to-fit message and nothing else; ZoomLevel is not changed here.
            get { return _zoomToFitCommand ?? (_zoomToFitCommand = new RelayCommand(() => { try { GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new LantavoPreviewZoomToFitMessageObject()); } catch (Exception ex) { LantavoTracer.TraceException(ex); } return; })); }
        }

        /// <summary>
        /// Replaced as a whole by SetJobAreas and holds no null entries.
        /// </summary>
        public ObservableCollection<LantavoJobArea> JobAreas { get; } = new ObservableCollection<LantavoJobArea>();

        public const string SelectedJobAreaPropertyName = "SelectedJobArea";
        /// <summary>
        /// Private setter: only SetJobAreas and Cleanup assign it. The raise at the end runs
        /// This_PropertyChanged, which rebuilds the setting objects, so any message boxes from the
        /// checks appear before the settings are refreshed.
        /// </summary>
        public LantavoJobArea SelectedJobArea
        {
            get { return _selectedJobArea; }
            private set
            {
                // Assigning the area that is already selected does nothing, so handlers are not
                // subscribed twice and the checks do not repeat.
                if (_selectedJobArea != value)
                {
                    // The old area is unsubscribed before the field is overwritten; reversing
                    // these steps would leave the old area's handlers attached.
                    UnregisterSelectedJobArea(_selectedJobArea);
                    _selectedJobArea = value;
                    RegisterSelectedJobArea(_selectedJobArea);

                    // Margins depend on the area's target, media size and placement, so they are
                    // recomputed for each new area, including null, which resets them to zero.
                    AdjustRollSpaces();

                    CheckFileFormat();
                    CheckForMissingFonts();

                    RaisePropertyChanged(SelectedJobAreaPropertyName);
                }
            }
        }

        public const string RollSpaceLeftPropertyName = "RollSpaceLeft";
        public double RollSpaceLeft
        {
            get { return _rollSpaceLeft; }
            // Exact double comparison: only a different value raises a change.
            private set { if (_rollSpaceLeft != value) { _rollSpaceLeft = value; RaisePropertyChanged(RollSpaceLeftPropertyName); } }
        }

        public const string RollSpaceRightPropertyName = "RollSpaceRight";
        public double RollSpaceRight
        {
            get { return _rollSpaceRight; }
            private set { if (_rollSpaceRight != value) { _rollSpaceRight = value; RaisePropertyChanged(RollSpaceRightPropertyName); } }
        }

        public const string RollSpacesValidPropertyName = "RollSpacesValid";
        public bool RollSpacesValid
        {
            get { return _rollSpacesValid; }
            private set { if (_rollSpacesValid != value) { _rollSpacesValid = value; RaisePropertyChanged(RollSpacesValidPropertyName); } }
        }

        public const string CurrentPrintQualitySettingPropertyName = "CurrentPrintQualitySetting";
        public LantavoPrintQualitySetting CurrentPrintQualitySetting
        {
            get { return _currentPrintQualitySetting; }
            // Reference comparison: UpdateSettingObjects builds a new print quality object on each
            // call, so every rebuild with a present setting raises a change even when the contents
            // are equal.
            protected set { if (ReferenceEquals(_currentPrintQualitySetting, value)) { return; } _currentPrintQualitySetting = value; RaisePropertyChanged(CurrentPrintQualitySettingPropertyName); }
        }

        public const string CurrentStampSettingPropertyName = "CurrentStampSetting";
        public LantavoStampSetting CurrentStampSetting
        {
            get { return _currentStampSetting; }
            // As for print quality, each rebuild builds a new stamp object, so a present stamp
            // raises a change on every rebuild.
            protected set { if (ReferenceEquals(_currentStampSetting, value)) { return; } _currentStampSetting = value; RaisePropertyChanged(CurrentStampSettingPropertyName); }
        }

        public const string CurrentHpglSettingPropertyName = "CurrentHpglSetting";
        public LantavoHpglSetting CurrentHpglSetting
        {
            get { return _currentHpglSetting; }
            // UpdateSettingObjects assigns the area's own HPGL object, so this raises only when
            // the area holds a different instance.
            protected set { if (ReferenceEquals(_currentHpglSetting, value)) { return; } _currentHpglSetting = value; RaisePropertyChanged(CurrentHpglSettingPropertyName); }
        }

        public const string CurrentPsSettingPropertyName = "CurrentPsSetting";
        public LantavoPsSetting CurrentPsSetting
        {
            get { return _currentPsSetting; }
            protected set { if (ReferenceEquals(_currentPsSetting, value)) { return; } _currentPsSetting = value; RaisePropertyChanged(CurrentPsSettingPropertyName); }
        }

        public const string CurrentScanQualitySettingPropertyName = "CurrentScanQualitySetting";
        public LantavoScanQualitySetting CurrentScanQualitySetting
        {
            get { return _currentScanQualitySetting; }
            protected set { if (ReferenceEquals(_currentScanQualitySetting, value)) { return; } _currentScanQualitySetting = value; RaisePropertyChanged(CurrentScanQualitySettingPropertyName); }
        }

        public const string CurrentRotationPropertyName = "CurrentRotation";
        public LantavoRotation CurrentRotation
        {
            get { return _currentRotation; }
            // Set by UpdateSettingObjects from the area's effective rotation.
            protected set { if (_currentRotation == value) { return; } _currentRotation = value; RaisePropertyChanged(CurrentRotationPropertyName); }
        }

        public const string CurrentScannerIccPropertyName = "CurrentScannerIcc";
        private string _currentScannerIcc;

        /// <summary>
        /// IsSetScannerIcc follows this value and is true only for a non-empty string.
        /// </summary>
        public string CurrentScannerIcc
        {
            get { return _currentScannerIcc; }
            protected set { if (_currentScannerIcc == value) { return; } _currentScannerIcc = value; RaisePropertyChanged(CurrentScannerIccPropertyName); }
        }

        public const string CurrentPrinterIccPropertyName = "CurrentPrinterIcc";
        private string _currentPrinterIcc;

        public string CurrentPrinterIcc
        {
            get { return _currentPrinterIcc; }
            protected set { if (_currentPrinterIcc == value) { return; } _currentPrinterIcc = value; RaisePropertyChanged(CurrentPrinterIccPropertyName); }
        }

        public const string SelectedJobPageDisplayNamePropertyName = "SelectedJobPageDisplayName";
        /// <summary>
        /// Built by UpdateSelectedJobPageDisplayName from page number, page count, file name and
        /// zoom.
        /// </summary>
        public string SelectedJobPageDisplayName
        {
            get { return _selectedJobPageDisplayName; }
            private set { if (_selectedJobPageDisplayName == value) { return; } _selectedJobPageDisplayName = value; RaisePropertyChanged(SelectedJobPageDisplayNamePropertyName); }
        }

        public const string ZoomLevelPropertyName = "ZoomLevel";
        public double ZoomLevel
        {
            get { return _zoomLevel; }
            // Public setter; each change rebuilds SelectedJobPageDisplayName through
            // This_PropertyChanged.
            set { if (_zoomLevel == value) { return; } _zoomLevel = value; RaisePropertyChanged(ZoomLevelPropertyName); }
        }

        public const string UsePrintQualitySettingPropertyName = "UsePrintQualitySetting";
        public bool UsePrintQualitySetting
        {
            get { return _usePrintQualitySetting; }
            // Changing this or any of the other five filter toggles writes all six toggles to the
            // client setting.
            set { if (_usePrintQualitySetting == value) { return; } _usePrintQualitySetting = value; RaisePropertyChanged(UsePrintQualitySettingPropertyName); }
        }

        public const string IsSetPrintQualitySettingPropertyName = "IsSetPrintQualitySetting";
        private bool _isSetPrintQualitySetting;

        /// <summary>
        /// The IsSet flags are private and derived in This_PropertyChanged: true when the matching
        /// Current setting is non-null.
        /// </summary>
        public bool IsSetPrintQualitySetting
        {
            get { return _isSetPrintQualitySetting; }
            private set { if (_isSetPrintQualitySetting == value) { return; } _isSetPrintQualitySetting = value; RaisePropertyChanged(IsSetPrintQualitySettingPropertyName); }
        }

        public const string UseStampSettingPropertyName = "UseStampSetting";
        public bool UseStampSetting
        {
            get { return _useStampSetting; }
            set { if (_useStampSetting == value) { return; } _useStampSetting = value; RaisePropertyChanged(UseStampSettingPropertyName); }
        }

        public const string IsSetStampSettingPropertyName = "IsSetStampSetting";
        private bool _isSetStampSetting;

        public bool IsSetStampSetting
        {
            get { return _isSetStampSetting; }
            private set { if (_isSetStampSetting == value) { return; } _isSetStampSetting = value; RaisePropertyChanged(IsSetStampSettingPropertyName); }
        }

        public const string UseHpglSettingPropertyName = "UseHpglSetting";
        public bool UseHpglSetting
        {
            get { return _useHpglSetting; }
            set { if (_useHpglSetting == value) { return; } _useHpglSetting = value; RaisePropertyChanged(UseHpglSettingPropertyName); }
        }

        public const string IsSetHpglSettingPropertyName = "IsSetHpglSetting";
        private bool _isSetHpglSetting;

        public bool IsSetHpglSetting
        {
            get { return _isSetHpglSetting; }
            private set { if (_isSetHpglSetting == value) { return; } _isSetHpglSetting = value; RaisePropertyChanged(IsSetHpglSettingPropertyName); }
        }

        public const string UsePsSettingPropertyName = "UsePsSetting";
        public bool UsePsSetting
        {
            get { return _usePsSetting; }
            set { if (_usePsSetting == value) { return; } _usePsSetting = value; RaisePropertyChanged(UsePsSettingPropertyName); }
        }

        public const string IsSetPsSettingPropertyName = "IsSetPsSetting";
        private bool _isSetPsSetting;

        public bool IsSetPsSetting
        {
            get { return _isSetPsSetting; }
            private set { if (_isSetPsSetting == value) { return; } _isSetPsSetting = value; RaisePropertyChanged(IsSetPsSettingPropertyName); }
        }

        public const string UseScanQualitySettingPropertyName = "UseScanQualitySetting";
        public bool UseScanQualitySetting
        {
            get { return _useScanQualitySetting; }
            set { if (_useScanQualitySetting == value) { return; } _useScanQualitySetting = value; RaisePropertyChanged(UseScanQualitySettingPropertyName); }
        }

        public const string IsSetScanQualitySettingPropertyName = "IsSetScanQualitySetting";
        private bool _isSetScanQualitySetting;

        public bool IsSetScanQualitySetting
        {
            get { return _isSetScanQualitySetting; }
            private set { if (_isSetScanQualitySetting == value) { return; } _isSetScanQualitySetting = value; RaisePropertyChanged(IsSetScanQualitySettingPropertyName); }
        }

        public const string UseScannerIccPropertyName = "UseScannerIcc";
        public bool UseScannerIcc
        {
            get { return _useScannerIcc; }
            set { if (_useScannerIcc == value) { return; } _useScannerIcc = value; RaisePropertyChanged(UseScannerIccPropertyName); }
        }

        public const string IsSetScannerIccPropertyName = "IsSetScannerIcc";
        private bool _isSetScannerIcc;

        public bool IsSetScannerIcc
        {
            get { return _isSetScannerIcc; }
            private set { if (_isSetScannerIcc == value) { return; } _isSetScannerIcc = value; RaisePropertyChanged(IsSetScannerIccPropertyName); }
        }

        public const string UseAutoUpdatePropertyName = "UseAutoUpdate";
        /// <summary>
        /// Read only by RefreshCommand; unlike the filter toggles it is not written to the client
        /// setting.
        /// </summary>
        public bool UseAutoUpdate
        {
            get { return _useAutoUpdate; }
            set { if (_useAutoUpdate == value) { return; } _useAutoUpdate = value; RaisePropertyChanged(UseAutoUpdatePropertyName); }
        }

        public const string ShowGamutWarningPropertyName = "ShowGamutWarning";
        private bool _showGamutWarning;

        public bool ShowGamutWarning
        {
            get { return _showGamutWarning; }
            set { if (_showGamutWarning != value) { _showGamutWarning = value; RaisePropertyChanged(ShowGamutWarningPropertyName); } }
        }

        public const string ShowSoftProofPropertyName = "ShowSoftProof";
        private bool _showSoftProof;

        public bool ShowSoftProof
        {
            get { return _showSoftProof; }
            set { if (_showSoftProof != value) { _showSoftProof = value; RaisePropertyChanged(ShowSoftProofPropertyName); } }
        }

        public const string ShowGamutWarningIsEnabledPropertyName = "ShowGamutWarningIsEnabled";
        private bool _showGamutWarningIsEnabled;

        /// <summary>
        /// Public setter, but this class recomputes it from ColorSupport and the print quality
        /// setting whenever either changes.
        /// </summary>
        public bool ShowGamutWarningIsEnabled
        {
            get { return _showGamutWarningIsEnabled; }
            set { if (_showGamutWarningIsEnabled != value) { _showGamutWarningIsEnabled = value; RaisePropertyChanged(ShowGamutWarningIsEnabledPropertyName); } }
        }

        public const string ColorSupportPropertyName = "ColorSupport";
        private bool _colorSupport;

        /// <summary>
        /// Set from the host printer's color support; a change re-evaluates
        /// ShowGamutWarningIsEnabled.
        /// </summary>
        public bool ColorSupport
        {
            get { return _colorSupport; }
            set { if (_colorSupport != value) { _colorSupport = value; RaisePropertyChanged(ColorSupportPropertyName); } }
        }


        public const string ShowNavigationWindowPropertyName = "ShowNavigationWindow";
        public bool ShowNavigationWindow
        {
            get { return _showNavigationWindow; }
            set { if (_showNavigationWindow == value) { return; } _showNavigationWindow = value; RaisePropertyChanged(ShowNavigationWindowPropertyName); }
        }

        public const string ShowAoiIsAvailablePropertyName = "ShowAoiIsAvailable";
        public bool ShowAoiIsAvailable
        {
            get { return _showAoiIsAvailable; }
            set { if (_showAoiIsAvailable != value) { _showAoiIsAvailable = value; RaisePropertyChanged(ShowAoiIsAvailablePropertyName); } }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Compared with each incoming message's job type in HandleMessageObject; messages with no
        /// match are ignored.
        /// </summary>
        protected abstract LantavoJobTypes JobType { get; }

        #endregion

        #region public methods

        /// <summary>
        /// Virtual so subclasses can rebuild further settings; with no selected area the print
        /// quality, stamp, HPGL and PostScript objects all become null.
        /// </summary>
        public virtual void UpdateSettingObjects()
        {
            // A new object is built from the area's setting, so the ColorMode change below is
            // written to that new object and not to the area's own setting.
            var printQualitySetting = SelectedJobArea?.PrintQualitySetting != null ? new LantavoPrintQualitySetting(SelectedJobArea.PrintQualitySetting) : null;
            // Auto is replaced by the mode the area computes; for example an Auto area whose
            // effective mode is RGB shows RGB, which lets the gamut check below see a concrete
            // mode.
            if (printQualitySetting != null && printQualitySetting.ColorMode == LantavoColorMode.Auto)
            {
                var lantavoColorMode = SelectedJobArea.CalculateEffectiveColorMode();
                printQualitySetting.ColorMode = lantavoColorMode;
            }
            CurrentPrintQualitySetting = printQualitySetting;

            // The selected area is cast to LantavoUnitaryJobPropertiesBase. A null area or a
            // missing stamp gives a null stamp setting.
            CurrentStampSetting = ((LantavoUnitaryJobPropertiesBase)SelectedJobArea)?.UnitaryStamp?.Setting != null ? new LantavoStampSetting(((LantavoUnitaryJobPropertiesBase)SelectedJobArea).UnitaryStamp.Setting) : null;
            CurrentHpglSetting = SelectedJobArea?.HpglSetting;
            CurrentPsSetting = SelectedJobArea?.PsSetting;
            // Rotation is read only when an area is present; otherwise the previous rotation
            // stays.
            if (SelectedJobArea != null)
            {
                CurrentRotation = ((LantavoUnitaryJobPropertiesBase)this.SelectedJobArea).UnitaryEffectiveRotation;
            }

            // Runs last because the display name reads the page and zoom, not the settings, and
            // must be refreshed on every rebuild.
            UpdateSelectedJobPageDisplayName();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Runs only when the server's job validation is on; a missing file detail is only traced,
        /// while a file type of Aai shows a modal warning unless the client setting suppresses it,
        /// each time such an area is selected.
        /// </summary>
        private void CheckFileFormat()
        {
            if (LantavoServerSetting.DoJobValidation)
            {
                var jobPage = this._selectedJobArea?.JobPage;
                var jobFile = jobPage?.JobFile;
                if (jobFile != null)
                {
                    var fileDetail = jobFile.FileDetail;
                    if (fileDetail == null)
                    {
                        LantavoTracer.TraceWarning("Not file detail available");
                    }
                    else if (fileDetail.FileType == LantavoFileType.Aai && !this._clientSettingController.ClientSetting.SuppressUnsupportedFileFormatForHighResolutionPreviewWarning)
                    {
                        string caption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("UnsupportedFileFormatForHighResolutionPreview_WarningLabel");
                        MessageBox.Show(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_UnsupportedFileFormatForHighResolutionPreview"), caption, MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Warns once per page: a Yes answer marks the page as seen, while No leaves it unmarked so
        /// the warning returns on the next selection or MissingLocalFonts change.
        /// </summary>
        private void CheckForMissingFonts()
        {
            if (LantavoServerSetting.DoJobValidation)
            {
                var jobPage = this._selectedJobArea?.JobPage;
                string MissingFonts_WarningLabel = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("MissingLocalFonts_WarningLabel");
                // No warning when there is no page, the font list is null or empty, or the page
                // was already marked as seen.
                if (jobPage != null && !string.IsNullOrEmpty(jobPage.MissingLocalFonts) && !jobPage.MissingLocalFontsSeen)
                {
                    // A comma selects the plural text: "Arial,Helvetica" picks the Multiple key
                    // and "Arial" picks the Single key.
                    string localizedStringForKey = jobPage.MissingLocalFonts.Any(c => c == ',') ? "_EditorString_Preview_Could_Be_Different_Multiple" : "_EditorString_Preview_Could_Be_Different_Single";
                    
                    // The localized text gets the font list as argument 0 and a line break as
                    // argument 1.
                    if (MessageBox.Show(string.Format(LantavoLocalization.CurrentCulture.Culture, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(localizedStringForKey), jobPage.MissingLocalFonts, Environment.NewLine), MissingFonts_WarningLabel, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                       jobPage.MissingLocalFontsSeen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when all hold: the host printer supports color, a print quality setting is
        /// present, its mode is RGB and its color space is ISO 12647-7; the Auto mode is already
        /// resolved in UpdateSettingObjects.
        /// </summary>
        private void UpdateShowGamutWarningAndSoftProofIsEnabled()
        {                       
                ShowGamutWarningIsEnabled = ColorSupport && IsSetPrintQualitySetting && CurrentPrintQualitySetting != null && CurrentPrintQualitySetting.ColorMode == LantavoColorMode.Rgb && CurrentPrintQualitySetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.Iso_12647_7;
        }

        /// <summary>
        /// Writes all six toggles whenever any one changes; if the client setting raises change
        /// events for them, ClientSetting_PropertyChanged reads back equal values, the setters
        /// return early, and the loop ends.
        /// </summary>
        private void UpdateClientSetting()
        {
            LantavoWpfClientSettingBase clientSetting = _clientSettingController.ClientSetting;
            clientSetting.UsePrintQualityFilter = this.UsePrintQualitySetting;
            clientSetting.UseStampFilter = this.UseStampSetting;
            clientSetting.UseHpglFilter = this.UseHpglSetting;
            clientSetting.UsePsFilter = this.UsePsSetting;
            clientSetting.UseScanQualityFilter = this.UseScanQualitySetting;
            clientSetting.UseScannerIcc = this.UseScannerIcc;
        }

        /// <summary>
        /// Example: page index 2 in a file of 10 pages named Plan gives "3/10   Plan  @" followed
        /// by the zoom percentage text; N0 adds group separators, so 1234 pages appear as "1,234"
        /// in an English culture.
        /// </summary>
        private void UpdateSelectedJobPageDisplayName()
        {
            string selectedJobPageDisplayName = string.Empty;

            var jobPage = this.SelectedJobArea?.JobPage;
            if (jobPage != null)
            {
                try
                {
                    // PageIndex counts from zero, so one is added for display.
                    int thisPageOfNbPages = jobPage.PageIndex + 1;
                    string numberingStringFormat = "N0";
                    string thisPageOfNbPagesString = thisPageOfNbPages.ToString(numberingStringFormat, LantavoLocalization.CurrentCulture.Culture) 
                                                        + "/" 
                                                        + jobPage.JobFile.JobPages.Count.ToString(numberingStringFormat, LantavoLocalization.CurrentCulture.Culture);
                    string displayZoomLevelString = LantavoConversion.CurrentSystem.Percentage.MakeValueStringFromStandard(this.ZoomLevel, false, LantavoLocalization.CurrentCulture.Culture);

                    selectedJobPageDisplayName = thisPageOfNbPagesString + "   "
                                                + jobPage.JobFile.DisplayName
                                                + "  @" + displayZoomLevelString;

                }
                catch (FormatException ex) { LantavoTracer.TraceInfo("Can't create display name string with numbering for job page. {0}", ex.MessageAndType()); }
                catch (NullReferenceException ex) { LantavoTracer.TraceInfo("Can't create display name string with numbering for job page. {0}", ex.MessageAndType()); }
                catch (ArgumentNullException ex) { LantavoTracer.TraceInfo("Can't create display name string with numbering for job page. {0}", ex.MessageAndType()); }
            }

            // Assigned outside the try so a failure still clears a stale name.
            this.SelectedJobPageDisplayName = selectedJobPageDisplayName;
        }

        #endregion

        #region event handling methods

        //=> This_PropertyChanged
        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Runs synchronously inside each RaisePropertyChanged, so changes chain: a new
                // selection rebuilds the settings, a new print quality setting updates its IsSet
                // flag, and that flag feeds the gamut check.
                switch (e.PropertyName)
                {
                    case SelectedJobAreaPropertyName:
                        // Makes every selection change, including a change to null, rebuild the
                        // settings and the display name.
                        UpdateSettingObjects();
                        break;
                    case ZoomLevelPropertyName:
                        UpdateSelectedJobPageDisplayName();
                        break;
                    case UsePrintQualitySettingPropertyName:
                    case UseScanQualitySettingPropertyName:
                    case UseStampSettingPropertyName:
                    case UseHpglSettingPropertyName:
                    case UsePsSettingPropertyName:
                    case UseScannerIccPropertyName:
                    {
                        // One call covers all six toggles because UpdateClientSetting writes them
                        // together.
                        UpdateClientSetting();
                        break;
                    }
                    case CurrentScanQualitySettingPropertyName:
                        // CurrentScanQualitySetting is assigned only through its protected setter,
                        // so this flag follows whatever a subclass sets.
                        IsSetScanQualitySetting = this.CurrentScanQualitySetting != null;
                        break;
                    case CurrentPrintQualitySettingPropertyName:
                        // The IsSet flag is set before the gamut check, which reads it.
                        IsSetPrintQualitySetting = this.CurrentPrintQualitySetting != null;
                        UpdateShowGamutWarningAndSoftProofIsEnabled();
                        break;
                    case CurrentHpglSettingPropertyName:
                        IsSetHpglSetting = this.CurrentHpglSetting != null;
                        break;
                    case CurrentPsSettingPropertyName:
                        IsSetPsSetting = this.CurrentPsSetting != null;
                        break;
                    case CurrentStampSettingPropertyName:
                        IsSetStampSetting = this.CurrentStampSetting != null;
                        break;
                    case CurrentScannerIccPropertyName:
                        IsSetScannerIcc = !string.IsNullOrEmpty(this.CurrentScannerIcc);
                        break;
                    case ColorSupportPropertyName:
                        UpdateShowGamutWarningAndSoftProofIsEnabled();
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        /// <summary>
        /// Property names are compared as plain strings, so a renamed area property would no longer
        /// match any case here.
        /// </summary>
        private async void SelectedJobArea_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // dont allow exceptions to get out of async void:
            try
            {
                switch (e.PropertyName)
                {
                    // A new target can change the media size list, so the margins are recomputed.
                    case "UnitaryTarget":
                        AdjustRollSpaces();
                        break;
                    case "RequestedFeederMediaSizeId":
                        AdjustRollSpaces();
                        break;
                    // properties that can be changed in ...
                    case "UnitaryPrintQualityPreset":
                    case "UnitaryStamp":
                    case "UnitaryPsPreset":
                    case "UnitaryHpglPreset":
                    case "UnitaryEffectiveRotation":
                    {
                        // ... (combo)box selection, we wait a short time before updating the setting objects:
                        await SendWithDelay(UpdateSettingObjects, DELAY_AFTER_UNITARY_PROPERTY_CHANGED);
                        break;
                    }
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void JobPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Fonts reported after the area was selected still raise the warning.
                    case nameof(LantavoJobPage.MissingLocalFonts):
                        //warnings for missing fonts
                        this.CheckForMissingFonts();
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private async void UnitaryPrintQualitySetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // dont allow exceptions to get out of async void:
            try
            {
                // The null-conditional lets a null argument fall through every case without
                // throwing.
                switch (e?.PropertyName)
                {
                    // properties that can be changed in ...
                    case "FilterChainGray":
                    case "FilterChainBlack":
                    case "FilterChainCmyk":
                    case "FilterChainRgb":
                    case "FilterChainLab":
                    case "ColorManagementColorSpace":
                    case "EffectiveColorMode":
                    {
                        // ... (combo)box selection, we wait a short time before updating the setting objects:
                        await SendWithDelay(UpdateSettingObjects, DELAY_AFTER_UNITARY_PROPERTY_CHANGED);
                        break;
                    }
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private async void UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // dont allow exceptions to get out of async void:
            try
            {
                // ... (combo)box selection, we wait a short time before updating the setting objects:
                await SendWithDelay(UpdateSettingObjects, DELAY_AFTER_UNITARY_PROPERTY_CHANGED);
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void JobAreaEffectiveScalingPlacement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // A new anchor moves the free roll space between the left and right margins.
                    case "OutputAnchorRoll":
                        AdjustRollSpaces();
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        private void JobAreaEffectiveScalingPlacementOutputImageSize_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Only the width matters for the margins; height changes are ignored.
                    case nameof(LantavoSizeTuple.Width):
                        AdjustRollSpaces();
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        /// <summary>
        /// Protected so subclasses can delay their own updates; an exception from the action
        /// reaches whoever awaits this task.
        /// </summary>
        protected async Task SendWithDelay(Action action, TimeSpan delay)
        {
            await Task.Delay(delay);
            action();
        }

        /// <summary>
        /// Every instance listens on the default messenger, so the job type check keeps each
        /// preview to the areas of its own kind.
        /// </summary>
        private void HandleMessageObject(LantavoAreaPreviewMessageObject messageObject)
        {
            if (messageObject == null)
            {
                return;
            }

            // job type does not match the areas to preview
            if (!messageObject.JobType.HasAny(JobType))
            {
                return;
            }

            try
            {
                // Errors while applying the areas, including message boxes raised by the checks,
                // are traced rather than passed back to the sender.
                SetJobAreas(messageObject.AreaCollection, messageObject.SelectedArea);
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        /// <summary>
        /// Example: areas [A, null, B] with selected C give JobAreas [A, B] and no selection, which
        /// unsubscribes the old area; a null collection gives an empty list.
        /// </summary>
        private void SetJobAreas(ICollection<LantavoJobArea> jobAreas, LantavoJobArea selectedJobArea)
        {
            JobAreas.ReplaceCollection(jobAreas?.Where(ja => ja != null) ?? new LantavoJobArea[0]);
            // Keeping the current area when it is still listed leaves the setter a no-op, so no
            // checks or rebuild run again.
            SelectedJobArea = JobAreas.Contains(selectedJobArea) ? selectedJobArea : null;
        }

        /// <summary>
        /// Example: media width 914 and image width 600 leave 314; Left puts 314 on the right,
        /// Center 157 on each side, Right 314 on the left. An image of 1000 leaves -86, clamped to
        /// 0 and marked invalid.
        /// </summary>
        private void AdjustRollSpaces()
        {
            double rollSpaceLeft = 0.0;
            double rollSpaceRight = 0.0;
            bool rollSpacesValid = false;

            // A null area or a target that is not an installed printer leaves both margins at zero
            // and the result invalid.
            var printer = ((LantavoUnitaryJobPropertiesBase)this.SelectedJobArea)?.UnitaryTarget as LantavoInstalledPrinter;
            if (printer != null)
            {
                // An unknown media size id also leaves the margins at zero and the result invalid.
                var mediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == this.SelectedJobArea.RequestedFeederMediaSizeId);
                if (mediaSize != null)
                {
                    LantavoAnchorRoll anchorRoll = this.SelectedJobArea.EffectiveScalingPlacement.OutputAnchorRoll;
                    double imageWidth = this.SelectedJobArea.EffectiveScalingPlacement.OutputImageSize.Width;
                    double rollSpace = mediaSize.X - imageWidth;
                    rollSpacesValid = true;

                    // A too-narrow roll still yields zero margins so the view has values, but
                    // RollSpacesValid tells it they are not accurate.
                    if (rollSpace < 0)
                    {
                        LantavoTracer.TraceWarning("RollWidth {0} less than ImageWidth {1}. (cannot be displayed properly)", mediaSize.X, imageWidth);
                        rollSpacesValid = false;
                        rollSpace = 0;
                    }

                    switch (anchorRoll)
                    {
                        case LantavoAnchorRoll.Left:
                            rollSpaceRight = rollSpace;
                            break;
                        case LantavoAnchorRoll.Center:
                            rollSpaceLeft = rollSpace / 2;
                            rollSpaceRight = rollSpaceLeft;
                            break;
                        case LantavoAnchorRoll.Right:
                            rollSpaceLeft = rollSpace;
                            break;
                        // An unknown anchor keeps zero margins and marks them invalid.
                        default:
                            LantavoTracer.TraceWarning("Unexpected output AnchorRoll '{0}'.", anchorRoll);
                            rollSpacesValid = false;
                            break;
                    }
                }
            }

            // Assigned once at the end so each property raises at most one change per call.
            this.RollSpaceLeft = rollSpaceLeft;
            this.RollSpaceRight = rollSpaceRight;
            this.RollSpacesValid = rollSpacesValid;
        }

        /// <summary>
        /// Virtual so subclasses can attach more handlers; an override must be matched in
        /// UnregisterSelectedJobArea. The casts throw for an area that is not a
        /// LantavoUnitaryJobPropertiesBase.
        /// </summary>
        protected virtual void RegisterSelectedJobArea(LantavoJobArea jobArea)
        {
            if (jobArea != null)
            {
                jobArea.PropertyChanged += SelectedJobArea_PropertyChanged;
                jobArea.EffectiveScalingPlacement.PropertyChanged += JobAreaEffectiveScalingPlacement_PropertyChanged;
                jobArea.EffectiveScalingPlacement.OutputImageSize.PropertyChanged += JobAreaEffectiveScalingPlacementOutputImageSize_PropertyChanged;
                ((LantavoUnitaryJobPropertiesBase)jobArea).UnitaryPrintQualitySetting.PropertyChanged += UnitaryPrintQualitySetting_PropertyChanged;
                ((LantavoUnitaryJobPropertiesBase)jobArea).UnitaryPrintQualitySetting.UnitaryIccSetting.PropertyChanged += UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged;
                // The page is checked when the area is registered; a page attached later gets no
                // handler until the area is selected again.
                if (jobArea.JobPage != null)
                {
                    // register to the job page property changed
                    jobArea.JobPage.PropertyChanged += JobPage_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Detaches the same handlers from the same paths that RegisterSelectedJobArea used, so the
        /// two must change together.
        /// </summary>
        protected virtual void UnregisterSelectedJobArea(LantavoJobArea jobArea)
        {
            if (jobArea != null)
            {
                jobArea.PropertyChanged -= SelectedJobArea_PropertyChanged;
                jobArea.EffectiveScalingPlacement.PropertyChanged -= JobAreaEffectiveScalingPlacement_PropertyChanged;
                jobArea.EffectiveScalingPlacement.OutputImageSize.PropertyChanged -= JobAreaEffectiveScalingPlacementOutputImageSize_PropertyChanged;
                ((LantavoUnitaryJobPropertiesBase)jobArea).UnitaryPrintQualitySetting.PropertyChanged -= UnitaryPrintQualitySetting_PropertyChanged;
                ((LantavoUnitaryJobPropertiesBase)jobArea).UnitaryPrintQualitySetting.UnitaryIccSetting.PropertyChanged -= UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged;
                // unregister from the job page property changed
                if (jobArea.JobPage != null)
                {
                    jobArea.JobPage.PropertyChanged -= JobPage_PropertyChanged;
                }
            }
        }

        //=> TargetController_PropertyChange
        private void TargetController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ILantavoTargetController.HostPrinter):
                        // A null host printer counts as no color support, which also disables the
                        // gamut warning.
                        ColorSupport = _targetController.HostPrinter?.PrinterDescription.SupportsColor ?? false;
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        [LantavoTraceEntryExit]
        private void ClientSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The names match the client setting's properties; each case copies one value
                    // into the matching toggle, whose setter returns early when the value is
                    // unchanged.
                    case "UsePrintQualityFilter":
                        UsePrintQualitySetting = this._clientSettingController.ClientSetting.UsePrintQualityFilter;
                        break;
                    case "UseStampFilter":
                        UseStampSetting = this._clientSettingController.ClientSetting.UseStampFilter;
                        break;
                    case "UseHpglFilter":
                        UseHpglSetting = this._clientSettingController.ClientSetting.UseHpglFilter;
                        break;
                    case "UsePsFilter":
                        UsePsSetting = this._clientSettingController.ClientSetting.UsePsFilter;
                        break;
                    case "UseScanQualityFilter":
                        UseScanQualitySetting = this._clientSettingController.ClientSetting.UseScanQualityFilter;
                        break;
                    // The constant is "UseScannerIcc", the same name the client setting uses for
                    // this property.
                    case UseScannerIccPropertyName:
                        UseScannerIcc = this._clientSettingController.ClientSetting.UseScannerIcc;
                        break;
                }
            }
            catch (Exception ex) { LantavoTracer.TraceException(ex); }
        }

        #endregion

        #region ILantavoViewModelBase<ILantavoAppSettingController> IMPLEMENTATION

        /// <summary>
        /// The selection is cleared first, while This_PropertyChanged is still attached, so the
        /// area's handlers are removed and the settings are rebuilt to null; the base cleanup runs
        /// last.
        /// </summary>
        public override void Cleanup()
        {
            // remove the selected job area from SelectedJobAreaChanged
            SelectedJobArea = null;

            // unregister from the PropertyChanged event of the client setting:
            ((LantavoClientSetting)_clientSettingController.ClientSetting).PropertyChanged -= ClientSetting_PropertyChanged;

            // unregister from the PropertyChanged event of the target controller:
            _targetController.PropertyChanged -= TargetController_PropertyChanged;

            // unregister self
            PropertyChanged -= This_PropertyChanged;

            // Removes the registration made in the constructor, so the default messenger holds no
            // reference to this instance.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<LantavoAreaPreviewMessageObject>(this, HandleMessageObject);

            base.Cleanup();
        }

        #endregion
    }
}
