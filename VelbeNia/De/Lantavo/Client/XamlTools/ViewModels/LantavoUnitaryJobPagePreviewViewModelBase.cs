/*
 * Drives the preview of one unitary job page: the selected page arrives by messenger, the view
 * model hooks the page's first job area, and it mirrors that area's print quality, stamp, HPGL, PS
 * and rotation settings into bindable properties. HandleMessageObject filters each message by
 * JobType, so only the matching derived preview reacts. The SelectedUnitaryJobPage setter unhooks
 * the old page, hooks the new one, and then recomputes roll spaces, file and font checks and
 * settings, in that order. Change events from the page, its job area, the area's scaling
 * placement, the client setting and the target controller feed AdjustRollSpaces and
 * UpdateSettingObjects. This_PropertyChanged derives the IsSet flags and writes the Use flags back
 * to the client setting, and Cleanup detaches every handler the constructor attached.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Derived classes supply only JobType. Everything else, from page selection to setting
    /// mirroring, runs in this base through property change events.
    /// </summary>
    public abstract class LantavoUnitaryJobPagePreviewViewModelBase : LantavoWindowViewModel
    {
        #region Fields

        /// <summary>
        /// This 100 ms wait is used before UpdateSettingObjects runs again after a StampId or
        /// OutputRotation change on the job area. Each event schedules its own delayed call, so two
        /// changes inside the window cause two recalculations.
        /// </summary>
        protected static readonly TimeSpan DELAY_AFTER_UNITARY_PROPERTY_CHANGED = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// The client setting gives the initial Use flags in the constructor and receives them back
        /// in UpdateClientSetting. Its PropertyChanged event is hooked in the constructor and
        /// unhooked in Cleanup.
        /// </summary>
        private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;

        /// <summary>
        /// Only its HostPrinter changes are read here, to set ColorSupport.
        /// </summary>
        private readonly ILantavoTargetController _targetController;
        /// <summary>
        /// Used only in CheckForMissingFonts, to find the job info where a job-wide font warning
        /// suppression is stored.
        /// </summary>
        private readonly ILantavoJobItemsController _jobItemsController;
        /// <summary>
        /// This name is static readonly rather than const, so it cannot serve as a case label. It
        /// is only passed to OnPropertyChanged by the SelectedUnitaryJobPage setter.
        /// </summary>
        public static readonly string SelectedUnitaryJobPagePropertyName = "SelectedUnitaryJobPage";
        public const string SelectedJobAreaPropertyName = "SelectedJobArea";
        /// <summary>
        /// The three command fields are created on first access and cached, so every binding gets
        /// the same command instance.
        /// </summary>
        private RelayCommand _zoomOneToOneCommand;
        private RelayCommand _refreshCommand;
        private RelayCommand _zoomToFitCommand;
        /// <summary>
        /// Only the private SelectedUnitaryJobPage setter assigns this field, because that setter
        /// also moves the event subscriptions from the old page to the new one.
        /// </summary>
        private LantavoUnitaryJobPage _selectedUnitaryJobPage;
        public const string RollSpaceLeftPropertyName = "RollSpaceLeft";
        /// <summary>
        /// This is free roll width beside the image, in the same units as the media size X and the
        /// output image width. AdjustRollSpaces computes it, and it is 0 whenever the spaces are
        /// not valid.
        /// </summary>
        private double _rollSpaceLeft;
        public const string RollSpaceRightPropertyName = "RollSpaceRight";
        private double _rollSpaceRight;
        public const string RollSpacesValidPropertyName = "RollSpacesValid";
        /// <summary>
        /// This is false when there is no installed printer target, no matching media size, an
        /// image wider than the roll, or an unknown anchor.
        /// </summary>
        private bool _rollSpacesValid;
        public const string CurrentPrintQualitySettingPropertyName = "CurrentPrintQualitySetting";
        /// <summary>
        /// UpdateSettingObjects builds this by passing the job area's setting to a new
        /// LantavoPrintQualitySetting, and an Auto color mode is replaced there by the effective
        /// one.
        /// </summary>
        private LantavoPrintQualitySetting _currentPrintQualitySetting;
        public const string CurrentStampSettingPropertyName = "CurrentStampSetting";
        private LantavoStampSetting _currentStampSetting;
        public const string CurrentHpglSettingPropertyName = "CurrentHpglSetting";
        /// <summary>
        /// The HPGL and PS settings are taken straight from the job area, without building a new
        /// object.
        /// </summary>
        private LantavoHpglSetting _currentHpglSetting;
        public const string CurrentPsSettingPropertyName = "CurrentPsSetting";
        private LantavoPsSetting _currentPsSetting;
        public const string CurrentScanQualitySettingPropertyName = "CurrentScanQualitySetting";
        private LantavoScanQualitySetting _currentScanQualitySetting;
        public const string CurrentRotationPropertyName = "CurrentRotation";
        /// <summary>
        /// This stays Auto until UpdateSettingObjects runs while a job area is selected.
        /// </summary>
        private LantavoRotation _currentRotation = LantavoRotation.Auto;
        public const string CurrentScannerIccPropertyName = "CurrentScannerIcc";
        /// <summary>
        /// Nothing in this class assigns this field; derived classes set it through the protected
        /// setter, and This_PropertyChanged turns it into IsSetScannerIcc.
        /// </summary>
        private string _currentScannerIcc;
        public const string CurrentPrinterIccPropertyName = "CurrentPrinterIcc";
        private string _currentPrinterIcc;
        public const string SelectedJobPageDisplayNamePropertyName = "SelectedJobPageDisplayName";
        /// <summary>
        /// This holds an empty string when no job page is selected or the numbered name could not
        /// be built.
        /// </summary>
        private string _selectedJobPageDisplayName = string.Empty;
        public const string ZoomLevelPropertyName = "ZoomLevel";
        /// <summary>
        /// A value of 1 is the one-to-one zoom that ZoomOneToOneCommand restores. It is also the
        /// percentage shown at the end of the display name.
        /// </summary>
        private double _zoomLevel = 1;
        public const string UsePrintQualitySettingPropertyName = "UsePrintQualitySetting";
        /// <summary>
        /// The true defaults of the Use fields are overwritten in the constructor with the client
        /// setting's values.
        /// </summary>
        private bool _usePrintQualitySetting = true;
        public const string IsSetPrintQualitySettingPropertyName = "IsSetPrintQualitySetting";
        /// <summary>
        /// The IsSet fields are never set directly by callers. This_PropertyChanged sets each one
        /// from whether the matching Current value is non-null or, for the scanner ICC, non-empty.
        /// </summary>
        private bool _isSetPrintQualitySetting;
        public const string UseStampSettingPropertyName = "UseStampSetting";
        private bool _useStampSetting = true;
        public const string IsSetStampSettingPropertyName = "IsSetStampSetting";
        private bool _isSetStampSetting;
        public const string UseHpglSettingPropertyName = "UseHpglSetting";
        private bool _useHpglSetting = true;
        public const string IsSetHpglSettingPropertyName = "IsSetHpglSetting";
        private bool _isSetHpglSetting;
        public const string UsePsSettingPropertyName = "UsePsSetting";
        private bool _usePsSetting = true;
        public const string IsSetPsSettingPropertyName = "IsSetPsSetting";
        private bool _isSetPsSetting;
        public const string UseScanQualitySettingPropertyName = "UseScanQualitySetting";
        private bool _useScanQualitySetting = true;
        public const string IsSetScanQualitySettingPropertyName = "IsSetScanQualitySetting";
        private bool _isSetScanQualitySetting;
        public const string UseScannerIccPropertyName = "UseScannerIcc";
        private bool _useScannerIcc = true;
        public const string IsSetScannerIccPropertyName = "IsSetScannerIcc";
        private bool _isSetScannerIcc;
        public const string UseAutoUpdatePropertyName = "UseAutoUpdate";
        /// <summary>
        /// This flag is not stored in the client setting; only RefreshCommand reads it.
        /// </summary>
        private bool _useAutoUpdate = true;
        public const string ShowGamutWarningPropertyName = "ShowGamutWarning";
        private bool _showGamutWarning;
        public const string ShowSoftProofPropertyName = "ShowSoftProof";
        private bool _showSoftProof;
        public const string ShowGamutWarningIsEnabledPropertyName = "ShowGamutWarningIsEnabled";
        /// <summary>
        /// UpdateShowGamutWarningAndSoftProofIsEnabled recomputes this from ColorSupport and the
        /// current print quality setting.
        /// </summary>
        private bool _showGamutWarningIsEnabled;
        public const string ColorSupportPropertyName = "ColorSupport";
        /// <summary>
        /// This stays false until the target controller reports a HostPrinter change.
        /// </summary>
        private bool _colorSupport;
        public const string ShowNavigationWindowPropertyName = "ShowNavigationWindow";
        private bool _showNavigationWindow = true;
        public const string ShowAoiIsAvailablePropertyName = "ShowAoiIsAvailable";
        private bool _showAoiIsAvailable = true;

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="clientSettingController"></param>
        /// <param name="targetController"></param>
        /// <param name="jobItemsController"></param>
        protected LantavoUnitaryJobPagePreviewViewModelBase(
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoTargetController targetController,
            ILantavoJobItemsController jobItemsController) : base(false)
        {
            // All three controllers are required, because later code dereferences them without
            // checks.
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _jobItemsController = jobItemsController ?? throw new ArgumentNullException(nameof(jobItemsController));

            // The default WeakReferenceMessenger holds this recipient weakly. Cleanup still
            // unregisters it so that messages stop arriving as soon as the view model is cleaned
            // up.
            WeakReferenceMessenger.Default.Register<LantavoUnitaryJobPagePreviewMessageObject>(this, (r, m) => { HandleMessageObject(m); });

            // This handler is attached before the Use flags are loaded. Those flags are then
            // written to the backing fields, not through the setters, so construction raises no
            // change and does not write anything back to the client setting.
            PropertyChanged += This_PropertyChanged;
            _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;

            // The constructor copies the current client setting values so the filters start in the
            // state last saved there.
            _usePrintQualitySetting = _clientSettingController.ClientSetting.UsePrintQualityFilter;
            _useStampSetting = _clientSettingController.ClientSetting.UseStampFilter;
            _useHpglSetting = _clientSettingController.ClientSetting.UseHpglFilter;
            _usePsSetting = _clientSettingController.ClientSetting.UsePsFilter;
            _useScannerIcc = _clientSettingController.ClientSetting.UseScannerIcc;
            _useScanQualitySetting = _clientSettingController.ClientSetting.UseScanQualityFilter;

            // ColorSupport reacts only to later HostPrinter changes. A host printer that is
            // already set when this constructor runs is not read here.
            _targetController.PropertyChanged += TargetController_PropertyChanged;
        }

        /// <summary>
        /// This runs only when the application does job validation, and its only effect is a trace
        /// warning when the selected page's job file has no file detail.
        /// </summary>
        private void CheckFileFormat()
        {
            if (LantavoServerSetting.ApplicationDoesJobValidation)
            {
                var jobPage = SelectedJobArea?.JobPage;
                var jobFile = jobPage?.JobFile;
                if (null != jobFile)
                {
                    if (jobFile.FileDetail == null)
                    {
                        LantavoTracer.TraceWarning("Not file detail available");
                    }
                }
            }
        }

        /// <summary>
        /// Shows the missing fonts dialog at most until the user suppresses it, either for this
        /// page or for the whole job. The dialog appears only when validation is on, the page lists
        /// missing local fonts, the page warning has not been seen, the global setting does not
        /// suppress it, and the job info does not suppress it.
        /// </summary>
        private void CheckForMissingFonts()
        {
            if (LantavoServerSetting.ApplicationDoesJobValidation)
            {
                var jobPage = SelectedJobArea?.JobPage;
                if (null != jobPage)
                {
                    // The lookup may return null. In that case the warning is still shown, but a
                    // Job answer has nowhere to be stored.
                    ILantavoClientJobInfoReadOnly clientJobInfo = _jobItemsController.GetJobInfoOrNullByKey(jobPage.JobItem.JobKey);
                    if (!string.IsNullOrEmpty(jobPage.MissingLocalFonts) && !jobPage.MissingLocalFontsSeen
                        && !_clientSettingController.ClientSetting.SuppressMissingFontsWarning)
                    {
                        if (clientJobInfo == null || !clientJobInfo.SuppressFontsWarning)
                        {
                            // The comma count picks the wording. For example, "Arial" has no comma
                            // and uses the single key, while "Arial,Verdana" has one comma and
                            // uses the multiple key.
                            string localizationStringTag = jobPage.MissingLocalFonts.Count(c => c == ',') == 0 ? @"_EditorString_Preview_Could_Be_Different_Single" : @"_EditorString_Preview_Could_Be_Different_Multiple";
                            // The localized format gets the font list as argument 0 and a newline
                            // as argument 1. The window is owned by the main window, so ShowDialog
                            // keeps it modal over that window.
                            LantavoMissingFontsWindow window = new(string.Format(LantavoLocalization.CurrentCulture.Culture, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(localizationStringTag), jobPage.MissingLocalFonts, Environment.NewLine))
                            { Owner = System.Windows.Application.Current.MainWindow };
                            var dialogResult = window.ShowDialog();
                            // The answer defaults to No, and the window's Result is read only when
                            // ShowDialog returned true, so closing or cancelling the dialog counts
                            // as No.
                            LantavoMissingFontsWindowResult MissingFontsWindowResult = LantavoMissingFontsWindowResult.No;
                            if (dialogResult == true)
                            {
                                MissingFontsWindowResult = window.Result;
                            }

                            switch (MissingFontsWindowResult)
                            {
                                // Page marks only this job page as seen, so the other pages of the
                                // same job still warn.
                                case LantavoMissingFontsWindowResult.Page:
                                    jobPage.MissingLocalFontsSeen = true;
                                    break;
                                // Job stores the suppression on the job info. If no job info was
                                // found, nothing is stored and the warning comes back.
                                case LantavoMissingFontsWindowResult.Job:
                                    {
                                        if (null != clientJobInfo) clientJobInfo.SuppressFontsWarning = true;
                                        break;
                                    }
                                // No, or any other result, stores nothing, so the warning appears
                                // again the next time this page is selected.
                                default: break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All four conditions must hold: color support, a print quality setting, RGB color mode
        /// and manual color management. For example, a color printer with a Grayscale or
        /// Auto-resolved non-RGB mode gives false. ShowGamutWarning itself is left unchanged.
        /// </summary>
        private void UpdateShowGamutWarningAndSoftProofIsEnabled()
        {
            ShowGamutWarningIsEnabled = ColorSupport && IsSetPrintQualitySetting && CurrentPrintQualitySetting is
                                        { ColorMode: LantavoColorMode.Rgb, ColorManagementColorSpace: LantavoColorManagementColorSpace.Manual };
        }

        /// <summary>
        /// This writes all six Use flags, not only the one that changed. The client setting then
        /// raises its own events, which ClientSetting_PropertyChanged copies back into the same
        /// properties. The setters' equality checks stop that round trip after one pass.
        /// </summary>
        private void UpdateClientSetting()
        {
            var clientSetting = _clientSettingController.ClientSetting;

            clientSetting.UsePrintQualityFilter = UsePrintQualitySetting;
            clientSetting.UseStampFilter = UseStampSetting;
            clientSetting.UseHpglFilter = UseHpglSetting;
            clientSetting.UsePsFilter = UsePsSetting;
            clientSetting.UseScanQualityFilter = UseScanQualitySetting;
            clientSetting.UseScannerIcc = UseScannerIcc;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Setting ZoomLevel raises its change, and This_PropertyChanged then rebuilds the display
        /// name with the new percentage.
        /// </summary>
        public RelayCommand ZoomOneToOneCommand
        {
            get
            {
                return _zoomOneToOneCommand
                       ?? (_zoomOneToOneCommand = new RelayCommand(() =>
                       {
                           try
                           {
                               ZoomLevel = 1;
                           }
                           catch (Exception exc)
                           {
                               LantavoTracer.TraceException(exc);
                           }
                       }));
            }
        }

        /// <summary>
        /// This command always recomputes the setting objects. Only when auto update is off does it
        /// also broadcast a refresh message so previews redraw. Any exception is traced instead of
        /// reaching the command's caller.
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get
            {
                return _refreshCommand
                       ?? (_refreshCommand = new RelayCommand(() =>
                       {
                           try
                           {
                               UpdateSettingObjects();

                               if (!UseAutoUpdate)
                               {
                                   WeakReferenceMessenger.Default.Send(new LantavoPreviewRefreshMessageObject());
                               }
                           }
                           catch (Exception exc)
                           {
                               LantavoTracer.TraceException(exc);
                           }
                       }));
            }
        }

        /// <summary>
        /// This only broadcasts a message and does not change ZoomLevel itself. A new zoom appears
        /// here only if some recipient sets ZoomLevel afterwards.
        /// </summary>
        public RelayCommand ZoomToFitCommand
        {
            get
            {
                return _zoomToFitCommand
                       ?? (_zoomToFitCommand = new RelayCommand(() =>
                       {
                           try
                           {
                               WeakReferenceMessenger.Default.Send(new LantavoPreviewZoomToFitMessageObject());
                           }
                           catch (Exception exc)
                           {
                               LantavoTracer.TraceException(exc);
                           }
                       }));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// HandleMessageObject tests a message's JobType against this value with HasAny, so a
        /// message can address several previews at once.
        /// </summary>
        protected abstract LantavoJobTypes JobType { get; }
        /// <summary>
        /// Only RegisterSelectedJobArea and UnregisterSelectedJobArea set this. It is null when no
        /// page is selected or the page has no job areas.
        /// </summary>
        public LantavoJobArea SelectedJobArea { get; private set; }

        /// <summary>
        ///     Sets and gets the SelectedUnitaryJobPage property.
        /// </summary>
        public LantavoUnitaryJobPage SelectedUnitaryJobPage
        {
            get { return _selectedUnitaryJobPage; }
            private set
            {
                // Selecting the page that is already selected does nothing, so the font warning
                // and checks do not run again.
                if (_selectedUnitaryJobPage != value)
                {
                    // The old page must be unhooked before the field is replaced, otherwise its
                    // events would keep calling into this view model. Unregistering clears
                    // SelectedJobArea, and registering sets it to the new page's first area.
                    UnregisterSelectedUnitaryJobPage(_selectedUnitaryJobPage);
                    _selectedUnitaryJobPage = value;
                    RegisterSelectedUnitaryJobPage(_selectedUnitaryJobPage);

                    // These steps read SelectedJobArea, so they have to run after registration.
                    // With a null page they reset roll spaces and clear the setting objects.
                    AdjustRollSpaces();
                    CheckFileFormat();
                    CheckForMissingFonts();
                    UpdateSettingObjects();

                    // The selection change is raised last, so listeners see roll spaces, settings
                    // and the display name already updated.
                    OnPropertyChanged(SelectedUnitaryJobPagePropertyName);
                }
            }
        }

        /// <summary>
        ///     Sets and gets the RollSpaceLeft property.
        /// </summary>
        public double RollSpaceLeft
        {
            get { return _rollSpaceLeft; }
            private set
            {
                // Roll spaces are compared exactly as doubles, so only a real change raises an
                // event.
                if (_rollSpaceLeft != value)
                {
                    _rollSpaceLeft = value;
                    OnPropertyChanged(RollSpaceLeftPropertyName);
                }
            }
        }

        /// <summary>
        ///     Sets and gets the RollSpaceRight property.
        /// </summary>
        public double RollSpaceRight
        {
            get { return _rollSpaceRight; }
            private set
            {
                if (_rollSpaceRight != value)
                {
                    _rollSpaceRight = value;
                    OnPropertyChanged(RollSpaceRightPropertyName);
                }
            }
        }

        /// <summary>
        ///     Sets and gets the RollSpacesValid property.
        /// </summary>
        public bool RollSpacesValid
        {
            get { return _rollSpacesValid; }
            private set
            {
                if (_rollSpacesValid != value)
                {
                    _rollSpacesValid = value;
                    OnPropertyChanged(RollSpacesValidPropertyName);
                }
            }
        }

        /// <summary>
        ///     Gets the CurrentPrintQualitySetting property.
        /// </summary>
        public LantavoPrintQualitySetting CurrentPrintQualitySetting
        {
            get { return _currentPrintQualitySetting; }
            protected set
            {
                // An equal value returns early without raising. A real change makes
                // This_PropertyChanged update IsSetPrintQualitySetting and the gamut warning
                // enablement.
                if (_currentPrintQualitySetting == value)
                    return;

                _currentPrintQualitySetting = value;
                OnPropertyChanged(CurrentPrintQualitySettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets the CurrentStampSetting property.
        /// </summary>
        public LantavoStampSetting CurrentStampSetting
        {
            get { return _currentStampSetting; }
            protected set
            {
                if (_currentStampSetting == value)
                    return;

                _currentStampSetting = value;
                OnPropertyChanged(CurrentStampSettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets the CurrentHpglSetting property.
        /// </summary>
        public LantavoHpglSetting CurrentHpglSetting
        {
            get { return _currentHpglSetting; }
            protected set
            {
                if (_currentHpglSetting == value)
                    return;

                _currentHpglSetting = value;
                OnPropertyChanged(CurrentHpglSettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets the CurrentPsSetting property.
        /// </summary>
        public LantavoPsSetting CurrentPsSetting
        {
            get { return _currentPsSetting; }
            protected set
            {
                if (_currentPsSetting == value)
                    return;

                _currentPsSetting = value;
                OnPropertyChanged(CurrentPsSettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets the CurrentScanQualitySetting property.
        /// </summary>
        public LantavoScanQualitySetting CurrentScanQualitySetting
        {
            get { return _currentScanQualitySetting; }
            protected set
            {
                if (_currentScanQualitySetting == value)
                    return;

                _currentScanQualitySetting = value;
                OnPropertyChanged(CurrentScanQualitySettingPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the CurrentRotation property.
        /// </summary>
        public LantavoRotation CurrentRotation
        {
            get
            {
                return _currentRotation;
            }
            protected set
            {
                // The rotation setter is protected, and UpdateSettingObjects sets it only while a
                // job area is selected.
                if (_currentRotation == value)
                {
                    return;
                }

                _currentRotation = value;

                OnPropertyChanged(CurrentRotationPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the CurrentScannerIcc property.
        /// </summary>
        public string CurrentScannerIcc
        {
            get
            {
                return _currentScannerIcc;
            }

            protected set
            {
                if (_currentScannerIcc == value)
                {
                    return;
                }

                _currentScannerIcc = value;

                OnPropertyChanged(CurrentScannerIccPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the CurrentPrinterIcc property.
        /// </summary>
        public string CurrentPrinterIcc
        {
            get
            {
                return _currentPrinterIcc;
            }

            protected set
            {
                if (_currentPrinterIcc == value)
                {
                    return;
                }

                _currentPrinterIcc = value;

                OnPropertyChanged(CurrentPrinterIccPropertyName);
            }
        }

        public string SelectedJobPageDisplayName
        {
            get { return _selectedJobPageDisplayName; }
            private set
            {
                if (_selectedJobPageDisplayName == value)
                {
                    return;
                }

                _selectedJobPageDisplayName = value;

                OnPropertyChanged(SelectedJobPageDisplayNamePropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the property ZoomLevel.
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                return _zoomLevel;
            }

            set
            {
                // The zoom change drives UpdateSelectedJobPageDisplayName through
                // This_PropertyChanged.
                if (_zoomLevel == value)
                {
                    return;
                }

                _zoomLevel = value;

                OnPropertyChanged(ZoomLevelPropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the UsePrintQualitySetting property.
        /// </summary>
        public bool UsePrintQualitySetting
        {
            get
            {
                return _usePrintQualitySetting;
            }

            // Each Use setter's change makes UpdateClientSetting write all six flags back to the
            // client setting.
            set
            {
                if (_usePrintQualitySetting == value)
                {
                    return;
                }

                _usePrintQualitySetting = value;

                OnPropertyChanged(UsePrintQualitySettingPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the IsSetPrintQualitySetting property.
        /// </summary>
        public bool IsSetPrintQualitySetting
        {
            get
            {
                return _isSetPrintQualitySetting;
            }
            // Each IsSet setter is private and called only from This_PropertyChanged.
            private set
            {
                if (_isSetPrintQualitySetting == value)
                {
                    return;
                }

                _isSetPrintQualitySetting = value;

                OnPropertyChanged(IsSetPrintQualitySettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the UseStampSetting property.
        /// </summary>
        public bool UseStampSetting
        {
            get
            {
                return _useStampSetting;
            }

            set
            {
                if (_useStampSetting == value)
                {
                    return;
                }

                _useStampSetting = value;

                OnPropertyChanged(UseStampSettingPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the IsSetStampSetting property.
        /// </summary>
        public bool IsSetStampSetting
        {
            get
            {
                return _isSetStampSetting;
            }
            private set
            {
                if (_isSetStampSetting == value)
                {
                    return;
                }

                _isSetStampSetting = value;

                OnPropertyChanged(IsSetStampSettingPropertyName);
            }
        }
        /// <summary>
        ///     Gets and sets the UseHpglSetting property.
        /// </summary>
        public bool UseHpglSetting
        {
            get
            {
                return _useHpglSetting;
            }

            set
            {
                if (_useHpglSetting == value)
                {
                    return;
                }

                _useHpglSetting = value;

                OnPropertyChanged(UseHpglSettingPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the IsSetHpglSetting property.
        /// </summary>
        public bool IsSetHpglSetting
        {
            get
            {
                return _isSetHpglSetting;
            }
            private set
            {
                if (_isSetHpglSetting == value)
                {
                    return;
                }

                _isSetHpglSetting = value;

                OnPropertyChanged(IsSetHpglSettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the UsePsSetting property.
        /// </summary>
        public bool UsePsSetting
        {
            get
            {
                return _usePsSetting;
            }

            set
            {
                if (_usePsSetting == value)
                {
                    return;
                }

                _usePsSetting = value;

                OnPropertyChanged(UsePsSettingPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the IsSetPsSetting property.
        /// </summary>
        public bool IsSetPsSetting
        {
            get
            {
                return _isSetPsSetting;
            }
            private set
            {
                if (_isSetPsSetting == value)
                {
                    return;
                }

                _isSetPsSetting = value;

                OnPropertyChanged(IsSetPsSettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the UseScanQualitySetting property.
        /// </summary>
        public bool UseScanQualitySetting
        {
            get
            {
                return _useScanQualitySetting;
            }

            set
            {
                if (_useScanQualitySetting == value)
                {
                    return;
                }

                _useScanQualitySetting = value;

                OnPropertyChanged(UseScanQualitySettingPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the IsSetScanQualitySetting property.
        /// </summary>
        public bool IsSetScanQualitySetting
        {
            get
            {
                return _isSetScanQualitySetting;
            }
            private set
            {
                if (_isSetScanQualitySetting == value)
                {
                    return;
                }

                _isSetScanQualitySetting = value;

                OnPropertyChanged(IsSetScanQualitySettingPropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the UseScannerIcc property.
        /// </summary>
        public bool UseScannerIcc
        {
            get
            {
                return _useScannerIcc;
            }

            set
            {
                if (_useScannerIcc == value)
                {
                    return;
                }

                _useScannerIcc = value;

                OnPropertyChanged(UseScannerIccPropertyName);
            }
        }

        /// <summary>
        ///     Sets and gets the IsSetScannerIcc property.
        /// </summary>
        public bool IsSetScannerIcc
        {
            get
            {
                return _isSetScannerIcc;
            }

            private set
            {
                if (_isSetScannerIcc == value)
                {
                    return;
                }

                _isSetScannerIcc = value;

                OnPropertyChanged(IsSetScannerIccPropertyName);
            }
        }

        /// <summary>
        ///     Gets and sets the UseAutoUpdate property.
        /// </summary>
        public bool UseAutoUpdate
        {
            get
            {
                return _useAutoUpdate;
            }

            // Unlike the other Use flags, this one is not written to the client setting.
            set
            {
                if (_useAutoUpdate == value)
                {
                    return;
                }

                _useAutoUpdate = value;

                OnPropertyChanged(UseAutoUpdatePropertyName);
            }
        }

        public bool ShowGamutWarning
        {
            get { return _showGamutWarning; }
            set
            {
                if (_showGamutWarning != value)
                {
                    _showGamutWarning = value;

                    OnPropertyChanged(ShowGamutWarningPropertyName);
                }
            }
        }

        public bool ShowSoftProof
        {
            get { return _showSoftProof; }
            set
            {
                if (_showSoftProof != value)
                {
                    _showSoftProof = value;

                    OnPropertyChanged(ShowSoftProofPropertyName);
                }
            }
        }

        public bool ShowGamutWarningIsEnabled
        {
            get { return _showGamutWarningIsEnabled; }
            // This setter is public, but each ColorSupport or print quality change recomputes and
            // overwrites the value.
            set
            {
                if (_showGamutWarningIsEnabled != value)
                {
                    _showGamutWarningIsEnabled = value;

                    OnPropertyChanged(ShowGamutWarningIsEnabledPropertyName);
                }
            }
        }

        public bool ColorSupport
        {
            get { return _colorSupport; }
            // A change here triggers UpdateShowGamutWarningAndSoftProofIsEnabled through
            // This_PropertyChanged.
            set
            {
                if (_colorSupport != value)
                {
                    _colorSupport = value;

                    OnPropertyChanged(ColorSupportPropertyName);
                }
            }
        }

        public bool ShowNavigationWindow
        {
            get { return _showNavigationWindow; }
            set
            {
                if (_showNavigationWindow == value)
                {
                    return;
                }

                _showNavigationWindow = value;

                OnPropertyChanged(ShowNavigationWindowPropertyName);
            }
        }

        public bool ShowAoiIsAvailable
        {
            get { return _showAoiIsAvailable; }
            // The default is true, and nothing in this class changes it.
            set
            {
                if (_showAoiIsAvailable != value)
                {
                    _showAoiIsAvailable = value;

                    OnPropertyChanged(ShowAoiIsAvailablePropertyName);
                }
            }
        }
        #endregion

        private void UpdateSelectedJobPageDisplayName()
        {
            string displayName = string.Empty;
            var jobPage = SelectedJobArea?.JobPage;
            if (null != jobPage)
            {
                try
                {
                    // PageIndex is zero-based, hence the +1. The N0 format adds group separators
                    // for large numbers, such as "1,234" in an English culture.
                    var currentNumber = (jobPage.PageIndex + 1).ToString("N0", LantavoLocalization.CurrentCulture.Culture);
                    var totalNumber = jobPage.JobFile.JobPages.Count.ToString("N0", LantavoLocalization.CurrentCulture.Culture);

                    // The text has three spaces after the numbering and two before the at sign.
                    string numbering = currentNumber + @"/" + totalNumber;
                    var zoomString = LantavoConversion.CurrentSystem.Percentage.MakeValueStringFromStandard(ZoomLevel, false, LantavoLocalization.CurrentCulture.Culture);
                    displayName = numbering + "   " + jobPage.JobFile.DisplayName + "  @" + zoomString;
                }
                catch (FormatException exc1)
                {
                    LantavoTracer.TraceInfo("Can't create display name string with numbering for job page. {0}",
                        LantavoNewToolsPortable.MessageAndType(exc1));
                }
                catch (NullReferenceException exc2)
                {
                    LantavoTracer.TraceInfo("Can't create display name string with numbering for job page. {0}",
                        LantavoNewToolsPortable.MessageAndType(exc2));
                }
                catch (ArgumentNullException exc3)
                {
                    LantavoTracer.TraceInfo("Can't create display name string with numbering for job page. {0}",
                        LantavoNewToolsPortable.MessageAndType(exc3));
                }
            }

            // The name is always assigned, so deselecting a page or a failed build both set it to
            // the empty string.
            SelectedJobPageDisplayName = displayName;
        }

        /// <summary>
        /// This is the messenger callback. Null messages are ignored, as are messages whose job
        /// types do not overlap this preview's JobType.
        /// </summary>
        private void HandleMessageObject(LantavoUnitaryJobPagePreviewMessageObject messageObject)
        {
            if(messageObject == null)
            {
                return;
            }
            if (messageObject.JobType.HasAny(this.JobType))
            {
                try
                {
                    // The setter chain can open the fonts dialog and recompute everything. Any
                    // exception from it is traced here instead of reaching the messenger's sender.
                    SelectedUnitaryJobPage = messageObject.SelectedUnitaryJobPage;
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }
        }

        /// <summary>
        /// Splits the unused roll width around the output image according to the anchor. For
        /// example, with roll width 914 and image width 600, the space is 314: Left gives right
        /// 314, Right gives left 314, and Middle gives 157 each. An image width of 1000 gives a
        /// space of 0 and invalid spaces.
        /// </summary>
        private void AdjustRollSpaces()
        {
            double rollSpaceLeft = 0;
            double rollSpaceRight = 0;
            bool rollSpacesValid = false;

            // The as cast gives null for any target that is not an installed printer. In that case
            // the defaults of 0, 0 and invalid are published.
            var hostPrinter = SelectedJobArea?.CalculateUnitaryTarget() as LantavoInstalledPrinter;
            if (hostPrinter != null)
            {
                // The media size is the first one whose Id equals the job area's requested feeder
                // media size Id.
                LantavoMediaSize mediaSize = hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes
                    .FirstOrDefault(x => x.Id == SelectedJobArea.RequestedFeederMediaSizeId);
                if (mediaSize != null)
                {
                    var anchorRoll = SelectedJobArea.EffectiveScalingPlacement.OutputAnchorRoll;
                    var imageWidth = SelectedJobArea.EffectiveScalingPlacement.OutputImageSize.Width;

                    var space = mediaSize.X - imageWidth;
                    // The spaces are marked valid here, before the overflow and anchor checks
                    // below can turn them invalid again.
                    rollSpacesValid = true;

                    if (space < 0)
                    {
                        LantavoTracer.TraceWarning("RollWidth {0} less than ImageWidth {1}. (cannot be displayed properly)", mediaSize.X, imageWidth);

                        rollSpacesValid = false;
                        // Clamping to 0 keeps both spaces at zero instead of negative when the
                        // image is wider than the roll.
                        space = 0; // Bypass this calculation
                    }

                    switch (anchorRoll)
                    {
                        case LantavoAnchorRoll.Left:
                            rollSpaceRight = space;
                            break;
                        case LantavoAnchorRoll.Middle:
                            rollSpaceLeft = rollSpaceRight = space / 2;
                            break;
                        case LantavoAnchorRoll.Right:
                            rollSpaceLeft = space;
                            break;
                        // An anchor outside the three known values leaves both spaces at 0 and
                        // marks them invalid.
                        default:
                            LantavoTracer.TraceWarning("Unexpected output AnchorRoll '{0}'.", anchorRoll);
                            rollSpacesValid = false;
                            break;
                    }
                }
            }

            // All three values are assigned in one place, and each raises a change only if it
            // differs from the stored value.
            RollSpaceLeft = rollSpaceLeft;
            RollSpaceRight = rollSpaceRight;
            RollSpacesValid = rollSpacesValid;
        }

        /// <summary>
        /// Only the page's first job area is hooked. A page with no job areas leaves
        /// SelectedJobArea null.
        /// </summary>
        protected virtual void RegisterSelectedUnitaryJobPage(LantavoUnitaryJobPage unitaryJobPage)
        {
            if (null != unitaryJobPage)
            {
                unitaryJobPage.PropertyChanged += UnitaryJobPage_PropertyChanged;

                // ModelJobPage and its JobAreas are dereferenced without checks, so they must be
                // non-null for any page passed in.
                RegisterSelectedJobArea(unitaryJobPage.ModelJobPage.JobAreas.FirstOrDefault());
            }
        }

        /// <summary>
        /// This looks up the page's first job area again when unhooking, and detaches the handlers
        /// from that area.
        /// </summary>
        protected virtual void UnregisterSelectedUnitaryJobPage(LantavoUnitaryJobPage unitaryJobPage)
        {
            if (null != unitaryJobPage)
            {
                unitaryJobPage.PropertyChanged -= UnitaryJobPage_PropertyChanged;

                UnregisterSelectedJobArea(unitaryJobPage.ModelJobPage.JobAreas.FirstOrDefault());
            }
        }

        /// <summary>
        /// This expects EffectiveScalingPlacement to be non-null. When the selection came through
        /// HandleMessageObject, an exception here ends up traced there.
        /// </summary>
        protected virtual void RegisterSelectedJobArea(LantavoJobArea jobArea)
        {
            if (null != jobArea)
            {
                SelectedJobArea = jobArea;
                jobArea.PropertyChanged += SelectedJobArea_PropertyChanged;
                jobArea.EffectiveScalingPlacement.PropertyChanged += JobAreaEffectiveScalingPlacement_PropertyChanged;
            }
        }

        protected virtual void UnregisterSelectedJobArea(LantavoJobArea jobArea)
        {
            if (null != jobArea)
            {
                // The selection is cleared before the handlers are removed, so any code that runs
                // next sees no job area.
                SelectedJobArea = null;
                jobArea.PropertyChanged -= SelectedJobArea_PropertyChanged;
                jobArea.EffectiveScalingPlacement.PropertyChanged -= JobAreaEffectiveScalingPlacement_PropertyChanged;
            }
        }

        /// <summary>
        /// Waits and then invokes the action. ConfigureAwait(true) resumes on the captured context,
        /// so a call started on the UI thread also runs the action there. A null action is ignored.
        /// </summary>
        protected static async Task SendWithDelay(Action action, TimeSpan delay)
        {
            await Task.Delay(delay).ConfigureAwait(true);
            action?.Invoke();
        }
        #region Event Handlers

        /// <summary>
        /// Only these five page properties trigger a recalculation, and it runs at once, without
        /// the delay used for job area events.
        /// </summary>
        private void UnitaryJobPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LantavoUnitaryJobPage.UnitaryHpglPreset):
                case nameof(LantavoUnitaryJobPage.UnitaryPsPreset):
                case nameof(LantavoUnitaryJobPage.UnitaryPrintQualitySetting):
                case nameof(LantavoUnitaryJobPage.UnitaryEffectiveRotation):
                case nameof(LantavoUnitaryJobPage.UnitaryStamp):
                    UpdateSettingObjects();
                    break;
            }
        }

        /// <summary>
        /// Any other target controller property is ignored. A null host printer gives false, and
        /// any exception is traced.
        /// </summary>
        private void TargetController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoTargetController.HostPrinter))
                {
                    ColorSupport = _targetController.HostPrinter?.PrinterDescription.SupportsColor ?? false;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Copies one changed client setting flag into the matching Use property. The Use setter
        /// ignores an equal value, which ends the round trip started by UpdateClientSetting.
        /// </summary>
        private void ClientSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoWpfClientSettingBase.UsePrintQualityFilter):
                        UsePrintQualitySetting = _clientSettingController.ClientSetting.UsePrintQualityFilter;
                        break;
                    case nameof(LantavoWpfClientSettingBase.UseStampFilter):
                        UseStampSetting = _clientSettingController.ClientSetting.UseStampFilter;
                        break;
                    case nameof(LantavoWpfClientSettingBase.UseHpglFilter):
                        UseHpglSetting = _clientSettingController.ClientSetting.UseHpglFilter;
                        break;
                    case nameof(LantavoWpfClientSettingBase.UsePsFilter):
                        UsePsSetting = _clientSettingController.ClientSetting.UsePsFilter;
                        break;
                    case nameof(LantavoWpfClientSettingBase.UseScanQualityFilter):
                        UseScanQualitySetting = _clientSettingController.ClientSetting.UseScanQualityFilter;
                        break;
                    // The constant's text, UseScannerIcc, is also the client setting's property
                    // name, so this case matches that setting's change.
                    case UseScannerIccPropertyName:
                        UseScannerIcc = _clientSettingController.ClientSetting.UseScannerIcc;
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// This is the view model's own change hub: Current values feed their IsSet flags, Use
        /// flags are written to the client setting, and zoom rebuilds the display name.
        /// </summary>
        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case SelectedJobAreaPropertyName:
                        UpdateSettingObjects();
                        break;
                    case ZoomLevelPropertyName:
                        UpdateSelectedJobPageDisplayName();
                        break;
                    case UseStampSettingPropertyName:
                    case UsePrintQualitySettingPropertyName:
                    case UseScanQualitySettingPropertyName:
                    case UseHpglSettingPropertyName:
                    case UsePsSettingPropertyName:
                    case UseScannerIccPropertyName:
                        UpdateClientSetting();
                        break;
                    case CurrentScanQualitySettingPropertyName:
                        IsSetScanQualitySetting = CurrentScanQualitySetting != null;
                        break;
                    case CurrentPrintQualitySettingPropertyName:
                        // IsSetPrintQualitySetting is updated before the enablement check because
                        // that check reads it.
                        IsSetPrintQualitySetting = CurrentPrintQualitySetting != null;
                        UpdateShowGamutWarningAndSoftProofIsEnabled();
                        break;
                    case CurrentHpglSettingPropertyName:
                        IsSetHpglSetting = CurrentHpglSetting != null;
                        break;
                    case CurrentPsSettingPropertyName:
                        IsSetPsSetting = CurrentPsSetting != null;
                        break;
                    case CurrentStampSettingPropertyName:
                        IsSetStampSetting = CurrentStampSetting != null;
                        break;
                    case CurrentScannerIccPropertyName:
                        // Both an empty string and null count as not set.
                        IsSetScannerIcc = !string.IsNullOrEmpty(CurrentScannerIcc);
                        break;
                    case ColorSupportPropertyName:
                        UpdateShowGamutWarningAndSoftProofIsEnabled();
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// This is an async void handler, so the try block also covers the awaited delayed update.
        /// Without it, an exception there would escape to the synchronization context.
        /// </summary>
        private async void SelectedJobArea_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoJobArea.RequestedFeederMediaSizeId):
                    case nameof(LantavoJobArea.TargetId):
                        // A different media size or target changes the roll width, so the spaces
                        // are recomputed at once.
                        AdjustRollSpaces();
                        break;
                    case nameof(LantavoJobArea.StampId):
                        Debug.WriteLine("  StampId_PropertyChanged");
                        // The stamp change waits 100 ms before UpdateSettingObjects runs, on the
                        // captured context.
                        await SendWithDelay(UpdateSettingObjects, DELAY_AFTER_UNITARY_PROPERTY_CHANGED).ConfigureAwait(true);
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }
        /// <summary>
        /// This is also an async void handler, and it uses the same try-around-await pattern as the
        /// job area handler.
        /// </summary>
        private async void JobAreaEffectiveScalingPlacement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoScalingPlacementSetting.OutputAnchorRoll):
                    case nameof(LantavoScalingPlacementSetting.OutputImageSize):
                        // The anchor and the output image size both feed the space calculation
                        // directly.
                        AdjustRollSpaces();
                        break;
                    case nameof(LantavoScalingPlacementSetting.OutputRotation):
                        await SendWithDelay(UpdateSettingObjects, DELAY_AFTER_UNITARY_PROPERTY_CHANGED).ConfigureAwait(true);
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        #endregion

        /// <summary>
        /// Recomputes every mirrored setting from the selected job area and page; a null area or
        /// page gives null settings. Each assignment that changes a value then updates the IsSet
        /// flags through This_PropertyChanged. Derived classes may override this method, and
        /// RefreshCommand calls it.
        /// </summary>
        public virtual void UpdateSettingObjects()
        {
            // Print quality setting
            var calculatedPrintQualitySetting = SelectedJobArea?.PrintQualitySetting != null ? new LantavoPrintQualitySetting(SelectedJobArea.PrintQualitySetting) : null;
            // An Auto color mode is replaced with whatever CalculateEffectiveColorMode returns for
            // the area. The gamut enablement check then sees the resolved mode instead of Auto.
            if (calculatedPrintQualitySetting is { ColorMode: LantavoColorMode.Auto })
            {
                var colorMode = SelectedJobArea.CalculateEffectiveColorMode();
                calculatedPrintQualitySetting.ColorMode = colorMode;
            }
            // This assignment runs the print quality branch of This_PropertyChanged, which updates
            // IsSetPrintQualitySetting and the gamut enablement.
            CurrentPrintQualitySetting = calculatedPrintQualitySetting;

            // Stamp settings
            var calculatedStampSetting = SelectedUnitaryJobPage?.UnitaryStamp?.Setting != null ? new LantavoStampSetting(SelectedUnitaryJobPage.UnitaryStamp.Setting) : null;
            CurrentStampSetting = calculatedStampSetting;

            // Hpgl settings
            CurrentHpglSetting = SelectedJobArea?.HpglSetting;

            // Ps settings
            CurrentPsSetting = SelectedJobArea?.PsSetting;

            // Rotation settings
            if (SelectedJobArea != null)
            {
                // Rotation is updated only while a job area exists, so with no area it keeps its
                // previous value.
                CurrentRotation = SelectedUnitaryJobPage.UnitaryEffectiveRotation;
            }

            // The display name is rebuilt last so it shows the current page and zoom.
            UpdateSelectedJobPageDisplayName();
        }

        #region Cleanup

        /// <summary>
        /// Cleanup first clears the selection while This_PropertyChanged is still attached. That
        /// detaches the page and job area handlers and resets the settings and IsSet flags. The
        /// remaining subscriptions are removed next, and the base cleanup runs last.
        /// </summary>
        public override void Cleanup()
        {
            SelectedUnitaryJobPage = null;

            _clientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;

            _targetController.PropertyChanged -= TargetController_PropertyChanged;

            PropertyChanged -= This_PropertyChanged;

            WeakReferenceMessenger.Default.Unregister<LantavoUnitaryJobPagePreviewMessageObject>(this);

            base.Cleanup();
        }

        #endregion
    }
}
