/*
 * Edits the parameters of the active print mode version of the print mode selected in a parent
 * media-setup view model. Initialize subscribes to the parent. When the parent's SelectedPrintMode
 * changes, the controller is asked for dither metadata for the first selected item's media subset,
 * DitherPatterns is refilled, and the active version's values are copied into the properties.
 * Every later property change marks IsDirty and recomputes SaveCommandEnabled by range-checking
 * values against the metadata entry of the current pattern. Saving writes the values into a deep
 * clone and hands it to the controller, and Cleanup detaches the handlers that the constructor and
 * Initialize attached.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels;

[LantavoFeaturePart(new[] { "CreateMedia" })]
public class LantavoPrintModeAdministrationViewModel : LantavoControlViewModel
{
    // Source of the dither metadata per media subset, and the sink for saved print mode versions.
    private readonly ILantavoMediaInfoController _mediaController;
    // Metadata for the media subset of the parent's first selected item; it is replaced on every
    // SelectedPrintMode change and is null when nothing is selected or the controller returns
    // null.
    private LantavoPrintModeMetaInformation _metaInfo;

    public const string MetaInformationPropertyName = "MetaInformation";
    // Entry of _metaInfo whose DitherPattern equals the current DitherPattern, or null if there is
    // none; its ranges drive CheckDataOfViewModel and its defaults drive CopyDefaultFromMeta.
    private LantavoPrintModeMetaInformationEntry _metaInformation;

    // Must be assigned before Initialize runs, because Initialize subscribes to the parent only
    // when this is non-null.
    public LantavoMediaSetupAdministrationViewModel? ParentViewModel
    {
        get;
        set;
    }

    public LantavoPrintModeMetaInformationEntry MetaInformation
    {
        get
        {
            return _metaInformation;
        }

        private set
        {
            // Like every setter here, it notifies only on an actual change, so assigning an equal
            // value neither marks the view model dirty nor re-runs validation in
            // Own_PropertyChanged.
            if (_metaInformation != value)
            {
                _metaInformation = value;
                OnPropertyChanged(MetaInformationPropertyName);
            }
        }
    }

    public const string DitherPatternPropertyName = "DitherPattern";
    private LantavoDitheringPattern _ditherPattern;

    // Starts empty and is filled only from _metaInfo, so DitherPattern passes validation only when
    // the metadata lists it.
    public ObservableCollection<LantavoDitheringPattern> DitherPatterns
    {
        get;
    }

    public LantavoDitheringPattern DitherPattern
    {
        get
        {
            return _ditherPattern;
        }

        set
        {
            // A real change makes Own_PropertyChanged look up the matching metadata entry and load
            // that entry's defaults into the other properties.
            if (_ditherPattern != value)
            {
                _ditherPattern = value;
                OnPropertyChanged(DitherPatternPropertyName);
            }
        }
    }

    public const string LpiPropertyName = "Lpi";
    private double _lpi;

    public double Lpi
    {
        get
        {
            return _lpi;
        }

        set
        {
            if (_lpi != value)
            {
                _lpi = value;
                OnPropertyChanged(LpiPropertyName);
            }
        }
    }

    public const string GammaPropertyName = "Gamma";
    private double _gamma;

    public double Gamma
    {
        get
        {
            return _gamma;
        }

        set
        {
            if (_gamma != value)
            {
                _gamma = value;
                OnPropertyChanged(GammaPropertyName);
            }
        }
    }

    public const string GammaFunctionPropertyName = "GammaFunction";
    private LantavoGammaFunction _gammaFunction;

    public ObservableCollection<LantavoGammaFunction> GammaFunctions
    {
        get;
    }

    public LantavoGammaFunction GammaFunction
    {
        get
        {
            return _gammaFunction;
        }

        set
        {
            if (_gammaFunction != value)
            {
                _gammaFunction = value;
                OnPropertyChanged(GammaFunctionPropertyName);
            }
        }
    }

    // The instance never changes; edits to its components arrive through
    // ComplexProperty_PropertyChanged rather than through this class's own PropertyChanged.
    public LantavoCmykFloatTuple RainbowAngle
    {
        get;
    }

    public const string InkMaxPropertyName = "InkMax";
    private double _inkMax;

    public double InkMax
    {
        get
        {
            return _inkMax;
        }

        set
        {
            if (_inkMax != value)
            {
                _inkMax = value;
                OnPropertyChanged(InkMaxPropertyName);
            }
        }
    }

    public const string ClusterOnRasterPropertyName = "ClusterOnRaster";
    private bool _clusterOnRaster;

    public bool ClusterOnRaster
    {
        get
        {
            return _clusterOnRaster;
        }

        set
        {
            if (_clusterOnRaster != value)
            {
                _clusterOnRaster = value;
                OnPropertyChanged(ClusterOnRasterPropertyName);
            }
        }
    }

    public const string NumberOfMicroClustersPropertyName = "NumberOfMicroClusters";
    private int _numberOfMicroClusters;

    // Together with ClusterOnRaster this decides ClusterMode through UpdateClusterMode; setting it
    // directly does not update ClusterMode.
    public int NumberOfMicroClusters
    {
        get
        {
            return _numberOfMicroClusters;
        }

        set
        {
            if (_numberOfMicroClusters != value)
            {
                _numberOfMicroClusters = value;
                OnPropertyChanged(NumberOfMicroClustersPropertyName);
            }
        }
    }

    public const string ClusterModePropertyName = "ClusterMode";
    private LantavoClusterMode _clusterMode;

    public LantavoClusterMode ClusterMode
    {
        get
        {
            return _clusterMode;
        }

        set
        {
            // A real change makes Own_PropertyChanged rewrite NumberOfMicroClusters and
            // ClusterOnRaster to the fixed pair for the new mode.
            if (_clusterMode != value)
            {
                _clusterMode = value;
                OnPropertyChanged(ClusterModePropertyName);
            }
        }
    }

    public ObservableCollection<LantavoClusterMode> ClusterModes
    {
        get;
    }

    public const string ImageEnhancementPropertyName = "ImageEnhancement";
    private int _imageEnhancement;

    public int ImageEnhancement
    {
        get
        {
            return _imageEnhancement;
        }

        set
        {
            if (_imageEnhancement != value)
            {
                _imageEnhancement = value;
                OnPropertyChanged(ImageEnhancementPropertyName);
            }
        }
    }

    public const string RenderDpiPropertyName = "RenderDpi";
    private int _renderDpi;

    public int RenderDpi
    {
        get
        {
            return _renderDpi;
        }

        set
        {
            if (_renderDpi != value)
            {
                _renderDpi = value;
                OnPropertyChanged(RenderDpiPropertyName);
            }
        }
    }

    public const string KeepBlackPropertyName = "KeepBlack";
    private bool _keepBlack;

    public bool KeepBlack
    {
        get
        {
            return _keepBlack;
        }

        set
        {
            if (_keepBlack != value)
            {
                _keepBlack = value;
                OnPropertyChanged(KeepBlackPropertyName);
            }
        }
    }

    public const string CompensateGreyPropertyName = "CompensateGrey";
    private bool _compensateGrey;

    public bool CompensateGrey
    {
        get
        {
            return _compensateGrey;
        }

        set
        {
            if (_compensateGrey != value)
            {
                _compensateGrey = value;
                OnPropertyChanged(CompensateGreyPropertyName);
            }
        }
    }

    public const string FindDarkestBlackPropertyName = "FindDarkestBlack";
    private bool _findDarkestBlack;

    public bool FindDarkestBlack
    {
        get
        {
            return _findDarkestBlack;
        }

        set
        {
            if (_findDarkestBlack != value)
            {
                _findDarkestBlack = value;
                OnPropertyChanged(FindDarkestBlackPropertyName);
            }
        }
    }

    // Same arrangement as RainbowAngle: a fixed instance whose component changes go through
    // ComplexProperty_PropertyChanged.
    public LantavoBlackColorFloatTuple Overlap
    {
        get;
    }

    public const string OverlapMethodPropertyName = "OverlapMethod";
    private LantavoOverlapMethod _overlapMethod;

    public ObservableCollection<LantavoOverlapMethod> OverlapMethods
    {
        get;
    }

    public LantavoOverlapMethod OverlapMethod
    {
        get
        {
            return _overlapMethod;
        }

        set
        {
            if (_overlapMethod != value)
            {
                _overlapMethod = value;
                OnPropertyChanged(OverlapMethodPropertyName);
            }
        }
    }

    public const string UseOnlyBlackAtLineBorderPropertyName = "UseOnlyBlackAtLineBorder";
    private bool _useOnlyBlackAtLineBorder;

    public bool UseOnlyBlackAtLineBorder
    {
        get
        {
            return _useOnlyBlackAtLineBorder;
        }

        set
        {
            if (_useOnlyBlackAtLineBorder != value)
            {
                _useOnlyBlackAtLineBorder = value;
                OnPropertyChanged(UseOnlyBlackAtLineBorderPropertyName);
            }
        }
    }

    public const string CmykLimitPropertyName = "CmykLimit";
    private double _cmykLimit;

    public double CmykLimit
    {
        get
        {
            return _cmykLimit;
        }

        set
        {
            if (_cmykLimit != value)
            {
                _cmykLimit = value;
                OnPropertyChanged(CmykLimitPropertyName);
            }
        }
    }

    public const string TertiaryExtendedActivePropertyName = "TertiaryExtendedActive";
    private bool _tertiaryExtendedActive;

    public bool TertiaryExtendedActive
    {
        get
        {
            return _tertiaryExtendedActive;
        }

        set
        {
            if (_tertiaryExtendedActive != value)
            {
                _tertiaryExtendedActive = value;
                OnPropertyChanged(TertiaryExtendedActivePropertyName);
            }
        }
    }

    public const string MaxWeightPropertyName = "MaxWeight";
    private double _maxWeight;

    public double MaxWeight
    {
        get
        {
            return _maxWeight;
        }

        set
        {
            if (_maxWeight != value)
            {
                _maxWeight = value;
                OnPropertyChanged(MaxWeightPropertyName);
            }
        }
    }

    public const string IsDirtyPropertyName = "IsDirty";
    private bool _isDirty;

    // Set by any data change and cleared by both copy methods; ItemSavePending saves only while it
    // is true.
    public bool IsDirty
    {
        get
        {
            return _isDirty;
        }

        set
        {
            if (_isDirty != value)
            {
                _isDirty = value;
                OnPropertyChanged(IsDirtyPropertyName);
            }
        }
    }

    private RelayCommand? _saveCommand;

    public RelayCommand SaveCommand
    {
        get
        {
            // Created on first access and cached. SavePrintMode itself is a no-op when no active
            // version exists.
            return _saveCommand ?? (_saveCommand = new RelayCommand(SavePrintMode));
        }
    }

    public static readonly string SaveCommandEnabledPropertyName = "SaveCommandEnabled";
    private bool _saveCommandEnabled;

    // SaveCommand is built without a can-execute delegate, so this flag reaches the UI only
    // through its own change notification.
    public bool SaveCommandEnabled
    {
        get
        {
            return _saveCommandEnabled;
        }

        private set
        {
            if (_saveCommandEnabled != value)
            {
                _saveCommandEnabled = value;
                OnPropertyChanged(SaveCommandEnabledPropertyName);
            }
        }
    }

    protected void CalculateSaveCommandEnabled()
    {
        SaveCommandEnabled = CheckDataOfViewModel();
    }

    private RelayCommand? _resetCommand;

    public RelayCommand ResetCommand
    {
        get
        {
            return _resetCommand ?? (_resetCommand = new RelayCommand(ResetPrintMode));
        }
    }

    [Inject]
    public LantavoPrintModeAdministrationViewModel(ILantavoMediaInfoController controller)
    {
        // A null controller fails construction at once instead of failing at the first metadata
        // lookup or save.
        _mediaController = controller ?? throw new ArgumentNullException("controller");

        // collections
        DitherPatterns = new ObservableCollection<LantavoDitheringPattern>();
        // These option lists are fixed, whereas DitherPatterns stays empty until the parent
        // selects a print mode.
        OverlapMethods = new ObservableCollection<LantavoOverlapMethod> { LantavoOverlapMethod.FixedValue, LantavoOverlapMethod.Csv };
        GammaFunctions = new ObservableCollection<LantavoGammaFunction> { LantavoGammaFunction.DotGainLinear, LantavoGammaFunction.Unknown, LantavoGammaFunction.Original };
        ClusterModes = new ObservableCollection<LantavoClusterMode> { LantavoClusterMode.MicroClusters, LantavoClusterMode.OffRaster, LantavoClusterMode.AlwaysColdstart };

        RainbowAngle = new LantavoCmykFloatTuple();
        // The tuple objects raise their own change events, so they need a separate handler to mark
        // the view model dirty.
        RainbowAngle.PropertyChanged += ComplexProperty_PropertyChanged;
        Overlap = new LantavoBlackColorFloatTuple();
        Overlap.PropertyChanged += ComplexProperty_PropertyChanged;

        // Listening to its own changes is what drives dirty tracking, cluster-mode mapping and
        // save validation.
        PropertyChanged += Own_PropertyChanged;
    }

    // Call once after ParentViewModel is set. A second call would subscribe the handlers twice.
    public void Initialize()
    {
        if (ParentViewModel != null)
        {
            ((ObservableObject)ParentViewModel).PropertyChanged += ParentViewModel_PropertyChanged;
            ParentViewModel.ItemSavePending += ParentViewModel_ItemSavePending;
        }
    }

    // Removes the parent subscriptions only if ParentViewModel is still set, then detaches the
    // constructor's handlers before the base cleanup.
    public override void Cleanup()
    {
        if (ParentViewModel != null)
        {
            ((ObservableObject)ParentViewModel).PropertyChanged -= ParentViewModel_PropertyChanged;
            ParentViewModel.ItemSavePending -= ParentViewModel_ItemSavePending;
        }

        RainbowAngle.PropertyChanged -= ComplexProperty_PropertyChanged;
        Overlap.PropertyChanged -= ComplexProperty_PropertyChanged;
        PropertyChanged -= Own_PropertyChanged;
        base.Cleanup();
    }

    protected bool CheckDataOfViewModel()
    {
        bool check = true;

        // The non-short-circuit & evaluates every check, and the result is the same as with &&. If
        // MetaInformation is null, each CheckData gets a null meta and returns false, so saving is
        // disabled. For example, Lpi 70 against an Lpi range of 50 to 100 passes. GammaFunction,
        // ClusterMode, the booleans and RenderDpi are not checked.
        check = check &
                DitherPatterns.Contains(DitherPattern) &
                CheckData(MetaInformation?.Lpi, Lpi) &
                CheckData(MetaInformation?.Gamma, Gamma) &
                CheckData(MetaInformation?.InkMax, InkMax) &
                CheckData(MetaInformation?.NumberOfMicroClusters, NumberOfMicroClusters) &
                CheckData(MetaInformation?.RainbowAngle, RainbowAngle) &
                OverlapMethods.Contains(OverlapMethod) &
                CheckData(MetaInformation?.Overlap, Overlap) &
                CheckData(MetaInformation?.CmykLimit, CmykLimit) &
                CheckData(MetaInformation?.ImageEnhancement, ImageEnhancement) &
                CheckData(MetaInformation?.MaxWeight, MaxWeight);

        return check;
    }

    // Inclusive range check. A null meta yields false, so a missing range counts as invalid rather
    // than unrestricted.
    private static bool CheckData(LantavoDitherParameterMetaInfoInt meta, double value)
    {
        bool retVal = false;

        if (meta != null)
        {
            retVal = value >= meta.MinimumValue && value <= meta.MaximumValue;
        }

        return retVal;
    }

    // Same inclusive check for floating-point ranges. For example, Gamma 1.0 with a range of 0.5
    // to 2.0 passes, and 2.01 fails.
    private static bool CheckData(LantavoDitherParameterMetaInfoFloat meta, double value)
    {
        bool retVal = false;

        if (meta != null)
        {
            retVal = value >= meta.MinimumValue && value <= meta.MaximumValue;
        }

        return retVal;
    }

    // Cyan, magenta and yellow share the color range, while black has its own range. A null meta
    // or tuple fails. For example, with color 0 to 90 and black 0 to 45, the angles 15/75/0/45
    // pass, and a black of 50 fails.
    private static bool CheckData(LantavoDitherParameterMetaInfoColor meta, LantavoCmykFloatTuple value)
    {
        bool retVal = false;

        if (meta != null && value != null)
        {
            retVal = value.Cyan >= meta.ColorMinimumValue && value.Cyan <= meta.ColorMaximumValue
                     && value.Magenta >= meta.ColorMinimumValue && value.Magenta <= meta.ColorMaximumValue
                     && value.Yellow >= meta.ColorMinimumValue && value.Yellow <= meta.ColorMaximumValue
                     && value.Black >= meta.BlackMinimumValue && value.Black <= meta.BlackMaximumValue;
        }

        return retVal;
    }

    // Same split as the CMYK overload: Color is checked against the color range and Black against
    // the black range.
    private static bool CheckData(LantavoDitherParameterMetaInfoColor meta, LantavoBlackColorFloatTuple value)
    {
        bool retVal = false;

        if (meta != null && value != null)
        {
            retVal = value.Color >= meta.ColorMinimumValue && value.Color <= meta.ColorMaximumValue
                     && value.Black >= meta.BlackMinimumValue && value.Black <= meta.BlackMaximumValue;
        }

        return retVal;
    }

    // DitherPattern is assigned first, because a change to it makes Own_PropertyChanged load the
    // metadata defaults, and the item's own values assigned afterwards must overwrite those
    // defaults. Every assignment also marks the view model dirty, which is why IsDirty is cleared
    // at the end.
    protected void CopyDataToViewModelFromItem(LantavoPrintModeVersion item)
    {
        if (item != null)
        {
            DitherPattern = item.Dithering.Pattern;
            Lpi = item.Dithering.Lpi;
            RainbowAngle.Cyan = item.Dithering.RainbowAngle.Cyan;
            RainbowAngle.Magenta = item.Dithering.RainbowAngle.Magenta;
            RainbowAngle.Yellow = item.Dithering.RainbowAngle.Yellow;
            RainbowAngle.Black = item.Dithering.RainbowAngle.Black;
            Gamma = item.Dithering.Gamma.Value;
            GammaFunction = item.Dithering.Gamma.Function;
            InkMax = item.Dithering.InkMax;
            ClusterOnRaster = item.Dithering.ClusterOnRaster;
            NumberOfMicroClusters = item.Dithering.NumberOfMicroClusters;
            // If the derived mode differs from the current one, the ClusterMode handler then
            // resets the two cluster fields to that mode's fixed pair; for example, 3 micro
            // clusters become 1.
            UpdateClusterMode();

            ImageEnhancement = item.ImageEnhancement;
            FindDarkestBlack = item.ColorManagementParameter.FindDarkestBlack;
            CompensateGrey = item.ColorManagementParameter.CompensateGrey;
            KeepBlack = item.ColorManagementParameter.KeepBlack;
            RenderDpi = item.RenderDpi;

            UseOnlyBlackAtLineBorder = item.Overlap.UseOnlyBlackAtLineBorder;
            OverlapMethod = item.Overlap.Method;
            Overlap.Black = item.Overlap.Black;
            Overlap.Color = item.Overlap.Color;

            CmykLimit = item.CmykProcessing.CmykLimit;

            TertiaryExtendedActive = item.ColorSeparation.Tertiary.ExtendedActive;
            MaxWeight = item.ColorSeparation.Tertiary.MaxWeight;
        }
        else
        {
            // set default values
            DitherPattern = LantavoDitheringPattern.Optimized;
            // Without an active version these fixed values are loaded instead; for example, Lpi
            // 70, RenderDpi 300, and Gamma, InkMax and CmykLimit of 1.
            Lpi = 70;
            Gamma = 1;
            GammaFunction = LantavoGammaFunction.DotGainLinear;
            InkMax = 1;
            RainbowAngle.Cyan = 0;
            RainbowAngle.Magenta = 0;
            RainbowAngle.Yellow = 0;
            RainbowAngle.Black = 0;
            NumberOfMicroClusters = 0;
            ClusterOnRaster = false;
            ImageEnhancement = 0;
            RenderDpi = 300;
            KeepBlack = false;
            CompensateGrey = false;
            FindDarkestBlack = false;
            UseOnlyBlackAtLineBorder = false;
            OverlapMethod = LantavoOverlapMethod.FixedValue;
            Overlap.Black = 0;
            Overlap.Color = 0;
            CmykLimit = 1;
            TertiaryExtendedActive = false;
            MaxWeight = 0;
            UpdateClusterMode();
        }

        // Clears the dirty flag that the assignments above set through Own_PropertyChanged, so a
        // freshly loaded state is clean.
        IsDirty = false;
    }

    // Maps the two stored cluster fields to a mode. Any nonzero count gives MicroClusters. A count
    // of 0 gives OffRaster when ClusterOnRaster is true and AlwaysColdstart otherwise.
    private void UpdateClusterMode()
    {
        if (NumberOfMicroClusters == 0)
        {
            ClusterMode = ClusterOnRaster ? LantavoClusterMode.OffRaster : LantavoClusterMode.AlwaysColdstart;
        }
        else
        {
            ClusterMode = LantavoClusterMode.MicroClusters;
        }
    }

    // Writes only the stored fields and never ClusterMode, which is derived again on load. The
    // item's nested parameter objects must already exist.
    protected void CopyDataFromViewModelToItem(LantavoPrintModeVersion item)
    {
        item.Dithering.Pattern = DitherPattern;
        item.Dithering.Lpi = Lpi;
        item.Dithering.RainbowAngle.Cyan = RainbowAngle.Cyan;
        item.Dithering.RainbowAngle.Magenta = RainbowAngle.Magenta;
        item.Dithering.RainbowAngle.Yellow = RainbowAngle.Yellow;
        item.Dithering.RainbowAngle.Black = RainbowAngle.Black;
        item.Dithering.Gamma.Value = Gamma;
        item.Dithering.Gamma.Function = GammaFunction;
        item.Dithering.InkMax = InkMax;
        item.Dithering.NumberOfMicroClusters = NumberOfMicroClusters;
        item.Dithering.ClusterOnRaster = ClusterOnRaster;

        item.ColorManagementParameter.FindDarkestBlack = FindDarkestBlack;
        item.ColorManagementParameter.CompensateGrey = CompensateGrey;
        item.ColorManagementParameter.KeepBlack = KeepBlack;
        item.RenderDpi = RenderDpi;
        item.ImageEnhancement = ImageEnhancement;

        item.Overlap.UseOnlyBlackAtLineBorder = UseOnlyBlackAtLineBorder;
        item.Overlap.Method = OverlapMethod;
        item.Overlap.Black = Overlap.Black;
        item.Overlap.Color = Overlap.Color;

        item.CmykProcessing.CmykLimit = CmykLimit;

        item.ColorSeparation.Tertiary.ExtendedActive = TertiaryExtendedActive;
        item.ColorSeparation.Tertiary.MaxWeight = MaxWeight;

        IsDirty = false;
    }

    // Runs when the parent announces a pending save, and saves only unsaved edits. Exceptions are
    // traced and not rethrown to the parent.
    private void ParentViewModel_ItemSavePending(object sender, EventArgs e)
    {
        try
        {
            if (IsDirty)
            {
                SavePrintMode();
            }
        }
        catch (Exception exception)
        {
            LantavoTracer.TraceException(exception);
        }
    }

    private void ParentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Reacts only to the parent's print mode selection. Other parent property changes are
            // ignored.
            if (e.PropertyName == "SelectedPrintMode")
            {
                // Resetting the pattern first runs the pattern-change handler against the previous
                // _metaInfo; the lookup and the copy below then replace whatever it set.
                DitherPattern = LantavoDitheringPattern.Optimized;
                var mediaInfoSubSet = ParentViewModel?.SelectedItems?.FirstOrDefault()?.MediaInfoSubset;
                if (mediaInfoSubSet != null)
                {
                    // Metadata is fetched for the first selected item only, even when the parent
                    // has several selected.
                    _metaInfo = _mediaController.GetDitherParameterMetaInfo(mediaInfoSubSet.Identifier);
                }
                else
                {
                    _metaInfo = null;
                }

                if (_metaInfo != null)
                {
                    // Offers exactly the patterns described by the new metadata.
                    DitherPatterns.ClearAndAdd(_metaInfo.DitherPatternMetaInformation.Select(x => x.DitherPattern));
                }
                else
                {
                    DitherPatterns.Clear();
                }

                MetaInformation = _metaInfo?.DitherPatternMetaInformation.FirstOrDefault(x => x.DitherPattern == DitherPattern);
                // A null active version takes the default branch of CopyDataToViewModelFromItem.
                CopyDataToViewModelFromItem(ParentViewModel?.SelectedPrintMode?.PrintMode?.ActivePrintModeVersion());
            }
        }
        catch (Exception exception)
        {
            LantavoTracer.TraceException(exception);
        }
    }

    private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            switch (e.PropertyName)
            {
                // Switching patterns loads that pattern's metadata defaults, which overwrite the
                // user's current values.
                case DitherPatternPropertyName:
                    MetaInformation = _metaInfo?.DitherPatternMetaInformation.FirstOrDefault(x => x.DitherPattern == DitherPattern);
                    CopyDefaultFromMeta(MetaInformation);
                    IsDirty = true;
                    break;
                // The nested assignments below re-enter this handler and take the default branch,
                // which only marks the view model dirty again.
                case ClusterModePropertyName:
                    switch (ClusterMode)
                    {
                        case LantavoClusterMode.OffRaster:
                            NumberOfMicroClusters = 0;
                            ClusterOnRaster = true;
                            break;
                        case LantavoClusterMode.MicroClusters:
                            NumberOfMicroClusters = 1;
                            ClusterOnRaster = false;
                            break;
                        case LantavoClusterMode.AlwaysColdstart:
                            NumberOfMicroClusters = 0;
                            ClusterOnRaster = false;
                            break;
                        default:
                            LantavoTracer.TraceError("Invalid value for cluster mode: {0}", ClusterMode);
                            break;
                    }

                    IsDirty = true;
                    break;
                // These changes carry no print data. Handling IsDirty in the default branch would
                // turn every IsDirty = false straight back into true.
                case "IsFeatureEnabled":
                case MetaInformationPropertyName:
                case IsDirtyPropertyName:
                    break;
                default:
                    IsDirty = true;
                    break;
            }

            // Runs after every own change, including the ignored ones, so SaveCommandEnabled
            // always reflects the current values.
            CalculateSaveCommandEnabled();
        }
        catch (Exception exception)
        {
            LantavoTracer.TraceException(exception);
        }
    }

    // Handles component edits of RainbowAngle and Overlap. Setting IsDirty to true also triggers
    // Own_PropertyChanged, which recomputes SaveCommandEnabled a second time.
    private void ComplexProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            CalculateSaveCommandEnabled();
            IsDirty = true;
        }
        catch (Exception exception)
        {
            LantavoTracer.TraceException(exception);
        }
    }

    // Reloads the active version and discards the edits. Unlike a selection change, it does
    // nothing when no active version exists.
    private void ResetPrintMode()
    {
        var item = ParentViewModel?.SelectedPrintMode?.PrintMode?.ActivePrintModeVersion();
        if (item != null)
        {
            CopyDataToViewModelFromItem(item);
        }
    }

    // Builds the version to save from a copy of the active version, so the shown version stays
    // unmodified until the controller stores the copy.
    private void SavePrintMode()
    {
        var activePrintModeVersion = ParentViewModel?.SelectedPrintMode?.PrintMode?.ActivePrintModeVersion();
        if (activePrintModeVersion != null)
        {
            // The deep clone keeps the nested parameter objects of the active version from being
            // changed by the writes below.
            var item = activePrintModeVersion.DeepClone();
            // When the pattern differs from the stored one, the new pattern's defaults are merged
            // first, so settings this view model does not expose also follow the new pattern
            // before the edited values overwrite the exposed ones.
            if (item.Dithering.Pattern != DitherPattern)
            {
                CopyDefaultFromMeta(item, MetaInformation);
            }

            CopyDataFromViewModelToItem(item);

            // maybe there was an update - user wants to use the version again
            // so the Calibration variable will be wrong, but this can be corrected later by the user
            if (!item.CanUseSameCalibration(activePrintModeVersion, _metaInfo))
            {
                // Only the flag is cleared here; the version is still saved.
                item.IsCalibrated = false;
            }

            // The active version was found through this same chain, so SelectedPrintMode is
            // non-null here.
            _mediaController.SavePrintModeVersion(ParentViewModel!.SelectedPrintMode!.MediaPrintModeId, item);
        }
    }

    // Merges each default parameter group of the metadata entry into the print mode, and sets
    // ImageEnhancement and RenderDpi directly.
    private static void CopyDefaultFromMeta(LantavoPrintModeVersion printMode, LantavoPrintModeMetaInformationEntry metaInformation)
    {
        // The ICC file is saved and restored so that merging the color management defaults cannot
        // replace it.
        var iccFile = printMode.ColorManagementParameter.IccFile;
        printMode.ColorManagementParameter.Merge(metaInformation.DefaultValues.ColorManagementParameter);
        printMode.ColorManagementParameter.IccFile = iccFile;
        printMode.CmykProcessing.Merge(metaInformation.DefaultValues.CmykProcessing);
        printMode.ColorSeparation.Merge(metaInformation.DefaultValues.ColorSeparation);
        printMode.Dithering.Merge(metaInformation.DefaultValues.Dithering);
        printMode.Overlap.Merge(metaInformation.DefaultValues.Overlap);
        printMode.ImageEnhancement = metaInformation.DefaultValues.ImageEnhancement;
        printMode.RenderDpi = metaInformation.DefaultValues.RenderDpi;
    }

    // A null entry leaves every property as it is. Each assignment goes through the setters, so
    // real changes mark the view model dirty. UpdateClusterMode at the end derives the mode from
    // the default cluster fields.
    private void CopyDefaultFromMeta(LantavoPrintModeMetaInformationEntry metaInformation)
    {
        if (metaInformation != null)
        {
            var defaultValues = metaInformation.DefaultValues;
            Lpi = defaultValues.Dithering.Lpi;
            RainbowAngle.Cyan = defaultValues.Dithering.RainbowAngle.Cyan;
            RainbowAngle.Magenta = defaultValues.Dithering.RainbowAngle.Magenta;
            RainbowAngle.Yellow = defaultValues.Dithering.RainbowAngle.Yellow;
            RainbowAngle.Black = defaultValues.Dithering.RainbowAngle.Black;
            Gamma = defaultValues.Dithering.Gamma.Value;
            GammaFunction = defaultValues.Dithering.Gamma.Function;
            InkMax = defaultValues.Dithering.InkMax;
            NumberOfMicroClusters = defaultValues.Dithering.NumberOfMicroClusters;
            ClusterOnRaster = defaultValues.Dithering.ClusterOnRaster;
            ImageEnhancement = defaultValues.ImageEnhancement;
            FindDarkestBlack = defaultValues.ColorManagementParameter.FindDarkestBlack;
            CompensateGrey = defaultValues.ColorManagementParameter.CompensateGrey;
            KeepBlack = defaultValues.ColorManagementParameter.KeepBlack;
            RenderDpi = defaultValues.RenderDpi;
            UseOnlyBlackAtLineBorder = defaultValues.Overlap.UseOnlyBlackAtLineBorder;
            OverlapMethod = defaultValues.Overlap.Method;
            Overlap.Black = defaultValues.Overlap.Black;
            Overlap.Color = defaultValues.Overlap.Color;
            CmykLimit = defaultValues.CmykProcessing.CmykLimit;
            TertiaryExtendedActive = defaultValues.ColorSeparation.Tertiary.ExtendedActive;
            MaxWeight = defaultValues.ColorSeparation.Tertiary.MaxWeight;
            UpdateClusterMode();
        }
    }
}
