/*
 * Keeps the scaling and placement controls in step with the job areas selected in a job, in both
 * directions. CalculateValuesForUiProperties merges the selected areas' settings into common
 * values and assigns them to bindable properties on the dispatcher. Where the areas disagree, the
 * value is null, NaN or Undefined. While those assignments run, a flag stops them from being
 * written back. Any other property change reaches the view model's own PropertyChanged handler,
 * which writes the value into each selected area on a worker thread, broadcasts a Layout update
 * message and recalculates. Messages, selection changes, preset, page-size and culture changes
 * feed the same refresh paths.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Infragistics.Windows.Ribbon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Abstract base built from a page-size provider, a scale-factor provider and a providers
    /// bundle that must carry a preset provider. Cleanup detaches the event handlers and the AOI
    /// message registration that the constructor attaches.
    /// </summary>
    public abstract class LantavoScalingPlacementViewModelBase
        : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Supplies the page sizes offered for place-on-page and resolves page-size ids from the
        /// model into list entries.
        /// </summary>
        private readonly ILantavoPageSizeProvider _pageSizeProvider;

        /// <summary>
        /// Supplies the numeric scale factors that are formatted into the percentage strings of
        /// ScalingPercentages.
        /// </summary>
        private readonly ILantavoScaleFactorsProvider _scaleFactorsProvider;
        /// <summary>
        /// Source of the scaling/placement presets. Its active entries become gallery items, and a
        /// picked gallery item is matched back to its preset by key.
        /// </summary>
        private readonly ILantavoScalingPlacementPresetProvider _scalingPlacementPresetProvider;

        /// <summary>
        /// Fixed option lists for the orientation, anchor-page and anchor-roll pickers. Each
        /// unknown list is its base list with Undefined appended. GetValid*Contents switches
        /// between these two cached instances, so the reference checks in the list setters detect a
        /// switch.
        /// </summary>
        private readonly List<LantavoOrientation> _baseOrientations;
        private readonly List<LantavoOrientation> _unknownOrientations;
        private readonly List<LantavoAnchorPage> _baseAnchorPages;
        private readonly List<LantavoAnchorPage> _unknownAnchorPages;
        /// <summary>
        /// The roll base list already holds Unknown as an ordinary choice; only the unknown list
        /// adds Undefined.
        /// </summary>
        private readonly List<LantavoAnchorRoll> _baseAnchorRolls;
        private readonly List<LantavoAnchorRoll> _unknownAnchorRolls;

        //HACK #33089 (Reduce Calculate().ValuesForUiProperties() calls when updating LantavoJob)
        private bool _updatingUiProperties;

        /// <summary>
        /// Names passed to OnPropertyChanged and matched by the PropertyChanged handler's switch,
        /// so each value must equal its property's name. The static readonly ones cannot be case
        /// labels, so the switch repeats their text as literals, and both copies must be kept
        /// alike.
        /// </summary>
        public const string ScalingPercentagesPropertyName = "ScalingPercentages";
        public const string SelectedScalingPercentagePropertyName = "SelectedScalingPercentage";
        public const string ScalingPlacementGalleryItemsPropertyName = "ScalingPlacementGalleryItems";
        public const string SelectedScalingPlacementGalleryItemPropertyName = "SelectedScalingPlacementGalleryItem";
        public const string PlaceByBorderLeftPropertyName = "PlaceByBorderLeft";
        public const string PlaceByBorderRightPropertyName = "PlaceByBorderRight";
        public const string PlaceByBorderTopPropertyName = "PlaceByBorderTop";
        public const string PlaceByBorderBottomPropertyName = "PlaceByBorderBottom";
        public const string PlaceOnPagePageSizePropertyName = "PlaceOnPagePageSize";
        public const string AnchorByRollsPropertyName = "AnchorByRolls";
        public const string PrinterPlacementPropertyName = "PrinterPlacement";
        public static readonly string AnchorPagePropertyName = "AnchorPage";
        public const string AnchorByPagesPropertyName = "AnchorByPages";
        public static readonly string PageSizeOrientationPropertyName = "PageSizeOrientation";
        /// <summary>
        /// The constant's name differs from its property, but its value is the property name
        /// PlaceOnPagePageSizeOrientations.
        /// </summary>
        public const string PlaceOnPageOrientationsPropertyName = "PlaceOnPagePageSizeOrientations";
        public const string PlacementModePropertyName = "PlacementMode";
        public static readonly string DoReducingOnlyPropertyName = "DoReducingOnly";
        public const string ScaleByIsEnabledPropertyName = "ScaleByIsEnabled";
        public const string PlaceOnPrinterIsEnabledPropertyName = "PlaceOnPrinterIsEnabled";
        public const string PlaceOnPageIsEnabledPropertyName = "PlaceOnPageIsEnabled";
        public const string PlaceByBorderIsEnabledPropertyName = "PlaceByBorderIsEnabled";
        public const string ScaleToPageDoFitToPlacementPageIsEnabledPropertyName = "ScaleToPageDoFitToPlacementPageIsEnabled";
        /// <summary>
        /// Its value is DoReducingOnlyIsEnabled, the property this constant notifies.
        /// </summary>
        public const string DoReducingOnlyIsEnabledIsEnabledPropertyName = "DoReducingOnlyIsEnabled";
        public const string PlaceOnPrinterIsActivePropertyName = "PlaceOnPrinterIsActive";
        public const string PlaceOnPageIsActivePropertyName = "PlaceOnPageIsActive";
        public const string PlaceByBorderIsActivePropertyName = "PlaceByBorderIsActive";
        public const string ScaleToPageDoFitToPlacementPagePropertyName = "ScaleToPageDoFitToPlacementPage";
        public const string ScaleByPropertyName = "ScaleBy";
        public const string ScaleToPagePageSizePropertyName = "ScaleToPagePageSize";
        public static readonly string UnitaryScalingSettingHeightPropertyName = "UnitaryScalingSettingHeight";
        public static readonly string UnitaryScalingSettingWidthPropertyName = "UnitaryScalingSettingWidth";
        public static readonly string UnitaryScalingSettingFactorPropertyName = "UnitaryScalingSettingFactor";
        public static readonly string UnitaryScalingSettingShortEdgePropertyName = "UnitaryScalingSettingShortEdge";
        public static readonly string UnitaryScalingSettingLongEdgePropertyName = "UnitaryScalingSettingLongEdge";
        public const string SelectedHorizontalOffsetModePropertyName = "SelectedHorizontalOffsetMode";
        public const string DisplayHorizontalOffsetPropertyName = "DisplayHorizontalOffset";
        public const string SelectedVerticalOffsetModePropertyName = "SelectedVerticalOffsetMode";
        public const string DisplayVerticalOffsetPropertyName = "DisplayVerticalOffset";
        public static readonly string DoCropOnPrinterMarginsPropertyName = "DoCropOnPrinterMargins";
        public const string AoiEditingActivePropertyName = "AoiEditingActive";

        /// <summary>
        /// Read live from the provider with no backing field. When that list changes,
        /// PageSizeProvider_ActivePageSizesCollectionChanged raises PropertyChanged for it on the
        /// dispatcher so bindings read it again.
        /// </summary>
        public IEnumerable<LantavoPageSize> PlaceOnPagePageSizes
            => _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries;
        /// <summary>
        /// The same instance is kept for the view model's lifetime. It is filled in the constructor
        /// and refilled in place after a culture change.
        /// </summary>
        public ObservableCollection<string> ScalingPercentages { get; }
        private string _selectedScalingPercentage;
        /// <summary>
        /// Set only by CalculateValuesForUiProperties. It holds the entry whose text equals the
        /// formatted common factor, or null when no entry matches, or an empty string when there is
        /// no common scaling setting.
        /// </summary>
        public string SelectedScalingPercentage
        {
            get => _selectedScalingPercentage;
            private set
            {
                if (value != _selectedScalingPercentage)
                {
                    _selectedScalingPercentage = value;
                    OnPropertyChanged(SelectedScalingPercentagePropertyName);
                }
            }
        }

        private ObservableCollection<GalleryItem> _scalingPlacementGalleryItems;
        /// <summary>
        /// Replaced as a whole by UpdateScalingPlacementGalleryItems. Every rebuild creates a new
        /// collection, so the reference check lets each rebuild notify. It becomes null when the
        /// preset provider yields no list.
        /// </summary>
        public ObservableCollection<GalleryItem> ScalingPlacementGalleryItems
        {
            get => _scalingPlacementGalleryItems;
            private set
            {
                if (!ReferenceEquals(_scalingPlacementGalleryItems, value))
                {
                    _scalingPlacementGalleryItems = value;
                    OnPropertyChanged(ScalingPlacementGalleryItemsPropertyName);
                }
            }
        }
        private GalleryItem _selectedScalingPlacementGalleryItem;
        /// <summary>
        /// Set by the user or by CalculateValuesForUiProperties. A user pick is resolved to its
        /// preset by key in the PropertyChanged handler, and the preset's setting is applied to
        /// every selected area.
        /// </summary>
        public GalleryItem SelectedScalingPlacementGalleryItem
        {
            get => _selectedScalingPlacementGalleryItem;
            set
            {
                if (!ReferenceEquals(_selectedScalingPlacementGalleryItem, value))
                {
                    _selectedScalingPlacementGalleryItem = value;
                    OnPropertyChanged(SelectedScalingPlacementGalleryItemPropertyName);
                }
            }
        }

        private double _placeByBorderLeft;
        /// <summary>
        /// Border distances for place-by-border. NaN stands for areas that have no common placement
        /// setting.
        /// </summary>
        public double PlaceByBorderLeft
        {
            get => _placeByBorderLeft;
            set
            {
                // Since NaN != NaN, assigning NaN while the field already holds NaN still passes
                // this check and raises PropertyChanged.
                if (_placeByBorderLeft != value)
                {
                    _placeByBorderLeft = value;
                    OnPropertyChanged(PlaceByBorderLeftPropertyName);
                }
            }
        }

        private double _placeByBorderRight;
        public double PlaceByBorderRight
        {
            get => _placeByBorderRight;
            set
            {
                if (_placeByBorderRight != value)
                {
                    _placeByBorderRight = value;
                    OnPropertyChanged(PlaceByBorderRightPropertyName);
                }
            }
        }

        private double _placeByBorderTop;
        public double PlaceByBorderTop
        {
            get => _placeByBorderTop;
            set
            {
                if (_placeByBorderTop != value)
                {
                    _placeByBorderTop = value;
                    OnPropertyChanged(PlaceByBorderTopPropertyName);
                }
            }
        }

        private double _placeByBorderBottom;
        public double PlaceByBorderBottom
        {
            get => _placeByBorderBottom;
            set
            {
                if (_placeByBorderBottom != value)
                {
                    _placeByBorderBottom = value;
                    OnPropertyChanged(PlaceByBorderBottomPropertyName);
                }
            }
        }

        private LantavoPageSize _placeOnPagePageSize;
        /// <summary>
        /// Compared by reference, so a different entry object with the same id still counts as a
        /// change.
        /// </summary>
        public LantavoPageSize PlaceOnPagePageSize
        {
            get => _placeOnPagePageSize;
            set
            {
                if (!ReferenceEquals(value, _placeOnPagePageSize))
                {
                    _placeOnPagePageSize = value;
                    OnPropertyChanged(PlaceOnPagePageSizePropertyName);
                }
            }
        }
        private IEnumerable<LantavoAnchorRoll> _anchorByRolls;
        /// <summary>
        /// Option list for the roll-anchor picker. The setter ignores null, which is how
        /// GetValidAnchorRollContents says the current list should stay.
        /// </summary>
        public IEnumerable<LantavoAnchorRoll> AnchorByRolls
        {
            get => _anchorByRolls;
            private set
            {
                if (!ReferenceEquals(_anchorByRolls, value) && value != null)
                {
                    _anchorByRolls = value;
                    OnPropertyChanged(AnchorByRollsPropertyName);
                }
            }
        }

        private LantavoAnchorRoll _printerPlacement;
        /// <summary>
        /// A change is written to the selected areas through PropagateAnchorRoll.
        /// SetPrinterPlacementCommand can also set it directly.
        /// </summary>
        public LantavoAnchorRoll PrinterPlacement
        {
            get => _printerPlacement;
            set
            {
                if (value != _printerPlacement)
                {
                    _printerPlacement = value;
                    OnPropertyChanged(PrinterPlacementPropertyName);
                }
            }
        }
        private LantavoAnchorPage _anchorPage;
        /// <summary>
        /// Undefined when there is no common placement setting. CalculateValuesForUiProperties
        /// assigns it before computing AnchorByPages, which depends on it.
        /// </summary>
        public LantavoAnchorPage AnchorPage
        {
            get => _anchorPage;
            set
            {
                if (_anchorPage != value)
                {
                    _anchorPage = value;
                    OnPropertyChanged(AnchorPagePropertyName);
                }
            }
        }

        private IEnumerable<LantavoAnchorPage> _anchorByPages;
        /// <summary>
        /// Same contract as AnchorByRolls: null from GetValidAnchorPageContents keeps the current
        /// list.
        /// </summary>
        public IEnumerable<LantavoAnchorPage> AnchorByPages
        {
            get => _anchorByPages;
            private set
            {
                if (!ReferenceEquals(_anchorByPages, value) && value != null)
                {
                    _anchorByPages = value;
                    OnPropertyChanged(AnchorByPagesPropertyName);
                }
            }
        }
        private LantavoOrientation _pageSizeOrientation;
        /// <summary>
        /// Undefined when no common value exists. Through GetValidOrientationContents, it decides
        /// whether the orientation list offers Undefined.
        /// </summary>
        public LantavoOrientation PageSizeOrientation
        {
            get => _pageSizeOrientation;
            set
            {
                if (_pageSizeOrientation != value)
                {
                    _pageSizeOrientation = value;
                    OnPropertyChanged(PageSizeOrientationPropertyName);
                }
            }
        }

        private IEnumerable<LantavoOrientation> _placeOnPagePageSizeOrientations;
        public IEnumerable<LantavoOrientation> PlaceOnPagePageSizeOrientations
        {
            get => _placeOnPagePageSizeOrientations;
            private set
            {
                if (!ReferenceEquals(_placeOnPagePageSizeOrientations, value) && value != null)
                {
                    _placeOnPagePageSizeOrientations = value;
                    OnPropertyChanged(PlaceOnPageOrientationsPropertyName);
                }
            }
        }

        private LantavoPlacementMode _placementMode;
        /// <summary>
        /// Chooses which of the printer, page and border placement groups is active.
        /// UpdateScalingPlacementStates derives the enabled and active flags from it.
        /// </summary>
        public LantavoPlacementMode PlacementMode
        {
            get => _placementMode;
            set
            {
                if (value != _placementMode)
                {
                    _placementMode = value;
                    OnPropertyChanged(PlacementModePropertyName);
                }
            }
        }

        private bool? _doReducingOnly;
        /// <summary>
        /// Null when the areas have no common value. The handler writes it to the areas only when
        /// it has a value.
        /// </summary>
        public bool? DoReducingOnly
        {
            get => _doReducingOnly;
            set
            {
                if (_doReducingOnly != value)
                {
                    _doReducingOnly = value;
                    OnPropertyChanged(DoReducingOnlyPropertyName);
                }
            }
        }
        /// <summary>
        /// This and the following enabled and active flags are computed only by
        /// UpdateScalingPlacementStates. Their private setters keep them read-only for bindings.
        /// </summary>
        private bool _scaleByIsEnabled;
        public bool ScaleByIsEnabled
        {
            get => _scaleByIsEnabled;
            private set
            {
                if (_scaleByIsEnabled != value)
                {
                    _scaleByIsEnabled = value;
                    OnPropertyChanged(ScaleByIsEnabledPropertyName);
                }
            }
        }

        private bool _placeOnPrinterIsEnabled;
        public bool PlaceOnPrinterIsEnabled
        {
            get => _placeOnPrinterIsEnabled;
            private set
            {
                if (value != _placeOnPrinterIsEnabled)
                {
                    _placeOnPrinterIsEnabled = value;
                    OnPropertyChanged(PlaceOnPrinterIsEnabledPropertyName);
                }
            }
        }

        private bool _placeOnPageIsEnabled;
        public bool PlaceOnPageIsEnabled
        {
            get => _placeOnPageIsEnabled;
            private set
            {
                if (value != _placeOnPageIsEnabled)
                {
                    _placeOnPageIsEnabled = value;
                    OnPropertyChanged(PlaceOnPageIsEnabledPropertyName);
                }
            }
        }

        private bool _placeByBorderIsEnabled;
        public bool PlaceByBorderIsEnabled
        {
            get => _placeByBorderIsEnabled;
            private set
            {
                if (value != _placeByBorderIsEnabled)
                {
                    _placeByBorderIsEnabled = value;
                    OnPropertyChanged(PlaceByBorderIsEnabledPropertyName);
                }
            }
        }
        private bool _scaleToPageDoFitToPlacementPageIsEnabled;
        public bool ScaleToPageDoFitToPlacementPageIsEnabled
        {
            get => _scaleToPageDoFitToPlacementPageIsEnabled;
            private set
            {
                if (_scaleToPageDoFitToPlacementPageIsEnabled != value)
                {
                    _scaleToPageDoFitToPlacementPageIsEnabled = value;
                    OnPropertyChanged(ScaleToPageDoFitToPlacementPageIsEnabledPropertyName);
                }
            }
        }
        private bool _doReducingOnlyIsEnabled;
        public bool DoReducingOnlyIsEnabled
        {
            get => _doReducingOnlyIsEnabled;
            private set
            {
                if (_doReducingOnlyIsEnabled != value)
                {
                    _doReducingOnlyIsEnabled = value; OnPropertyChanged(DoReducingOnlyIsEnabledIsEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// An active flag is true only when its group is enabled and PlacementMode selects it.
        /// Since PlacementMode holds one value, at most one of the three is active.
        /// </summary>
        private bool _placeOnPrinterIsActive;
        public bool PlaceOnPrinterIsActive
        {
            get => _placeOnPrinterIsActive;
            private set
            {
                if (value != _placeOnPrinterIsActive)
                {
                    _placeOnPrinterIsActive = value;
                    OnPropertyChanged(PlaceOnPrinterIsActivePropertyName);
                }
            }
        }

        private bool _placeOnPageIsActive;
        public bool PlaceOnPageIsActive
        {
            get => _placeOnPageIsActive;
            private set
            {
                if (value != _placeOnPageIsActive)
                {
                    _placeOnPageIsActive = value;
                    OnPropertyChanged(PlaceOnPageIsActivePropertyName);
                }
            }
        }

        private bool _placeByBorderIsActive;
        public bool PlaceByBorderIsActive
        {
            get => _placeByBorderIsActive;
            private set
            {
                if (value != _placeByBorderIsActive)
                {
                    _placeByBorderIsActive = value;
                    OnPropertyChanged(PlaceByBorderIsActivePropertyName);
                }
            }
        }

        private bool? _scaleToPageDoFitToPlacementPage;
        /// <summary>
        /// Null when the areas disagree. When true in page placement mode, ScaleBy is disabled and
        /// DoReducingOnly becomes available.
        /// </summary>
        public bool? ScaleToPageDoFitToPlacementPage
        {
            get => _scaleToPageDoFitToPlacementPage;
            set
            {
                if (_scaleToPageDoFitToPlacementPage != value)
                {
                    _scaleToPageDoFitToPlacementPage = value;
                    OnPropertyChanged(ScaleToPageDoFitToPlacementPagePropertyName);
                }
            }
        }
        private LantavoScaleBy _scaleBy;
        /// <summary>
        /// Changing it to anything other than Undefined or ShortEdge also sets DoFitToPlacementPage
        /// to false in every selected area.
        /// </summary>
        public LantavoScaleBy ScaleBy
        {
            get => _scaleBy;
            set
            {
                if (value != _scaleBy)
                {
                    _scaleBy = value;
                    OnPropertyChanged(ScaleByPropertyName);
                }
            }
        }

        private LantavoPageSize _scaleToPagePageSize;
        /// <summary>
        /// Resolved from the common scaling PageSizeId. It is written back by Id, and only when not
        /// null.
        /// </summary>
        public LantavoPageSize ScaleToPagePageSize
        {
            get => _scaleToPagePageSize;
            set
            {
                if (!ReferenceEquals(value, _scaleToPagePageSize))
                {
                    _scaleToPagePageSize = value;
                    OnPropertyChanged(ScaleToPagePageSizePropertyName);
                }
            }
        }

        private double? _unitaryScalingSettingHeight;
        /// <summary>
        /// This and the width, short-edge and long-edge values are null when the areas have no
        /// common value. In that case the handler writes nothing back.
        /// </summary>
        public double? UnitaryScalingSettingHeight
        {
            get => _unitaryScalingSettingHeight;
            set
            {
                if (_unitaryScalingSettingHeight != value)
                {
                    _unitaryScalingSettingHeight = value;
                    OnPropertyChanged(UnitaryScalingSettingHeightPropertyName);
                }
            }
        }

        private double? _unitaryScalingSettingWidth;
        public double? UnitaryScalingSettingWidth
        {
            get => _unitaryScalingSettingWidth;
            set
            {
                if (_unitaryScalingSettingWidth != value)
                {
                    _unitaryScalingSettingWidth = value;
                    OnPropertyChanged(UnitaryScalingSettingWidthPropertyName);
                }
            }
        }

        private double _unitaryScalingSettingFactor;
        /// <summary>
        /// Unlike its siblings it is not nullable. Without a common setting it holds
        /// LantavoUnitaryScalingSetting.NonUnitaryFactor, and the handler writes back whatever
        /// value it holds.
        /// </summary>
        public double UnitaryScalingSettingFactor
        {
            get => _unitaryScalingSettingFactor;
            set
            {
                if (_unitaryScalingSettingFactor != value)
                {
                    _unitaryScalingSettingFactor = value;
                    OnPropertyChanged(UnitaryScalingSettingFactorPropertyName);
                }
            }
        }

        private double? _unitaryScalingSettingShortEdge;
        public double? UnitaryScalingSettingShortEdge
        {
            get => _unitaryScalingSettingShortEdge;
            set
            {
                if (_unitaryScalingSettingShortEdge != value)
                {
                    _unitaryScalingSettingShortEdge = value;
                    OnPropertyChanged(UnitaryScalingSettingShortEdgePropertyName);
                }
            }
        }

        private double? _unitaryScalingSettingLongEdge;
        public double? UnitaryScalingSettingLongEdge
        {
            get => _unitaryScalingSettingLongEdge;
            set
            {
                if (_unitaryScalingSettingLongEdge != value)
                {
                    _unitaryScalingSettingLongEdge = value;
                    OnPropertyChanged(UnitaryScalingSettingLongEdgePropertyName);
                }
            }
        }
        /// <summary>
        /// The side that the unsigned DisplayHorizontalOffset is measured from. Right makes the
        /// stored offset negative. It starts as Left until the first calculation.
        /// </summary>
        private LantavoHorizontalAlignment _selectedHorizontalOffsetMode = LantavoHorizontalAlignment.Left;
        public LantavoHorizontalAlignment SelectedHorizontalOffsetMode
        {
            get => _selectedHorizontalOffsetMode;
            set
            {
                if (_selectedHorizontalOffsetMode != value)
                {
                    _selectedHorizontalOffsetMode = value;
                    OnPropertyChanged(SelectedHorizontalOffsetModePropertyName);
                }
            }
        }

        private double _displayHorizontalOffset;
        /// <summary>
        /// Magnitude of the horizontal offset, or NaN when no common value exists. The stored
        /// offset is this value with the sign chosen by the mode.
        /// </summary>
        public double DisplayHorizontalOffset
        {
            get => _displayHorizontalOffset;
            set
            {
                if (_displayHorizontalOffset != value)
                {
                    _displayHorizontalOffset = value;
                    OnPropertyChanged(DisplayHorizontalOffsetPropertyName);
                }
            }
        }
        /// <summary>
        /// Bottom makes the stored vertical offset negative. It starts as Top.
        /// </summary>
        private LantavoVerticalAlignment _selectedVerticalOffsetMode = LantavoVerticalAlignment.Top;
        public LantavoVerticalAlignment SelectedVerticalOffsetMode
        {
            get => _selectedVerticalOffsetMode;
            set
            {
                if (_selectedVerticalOffsetMode != value)
                {
                    _selectedVerticalOffsetMode = value;
                    OnPropertyChanged(SelectedVerticalOffsetModePropertyName);
                }
            }
        }

        private double _displayVerticalOffset;
        public double DisplayVerticalOffset
        {
            get => _displayVerticalOffset;
            set
            {
                if (_displayVerticalOffset != value)
                {
                    _displayVerticalOffset = value;
                    OnPropertyChanged(DisplayVerticalOffsetPropertyName);
                }
            }
        }

        private bool? _doCropOnPrinterMargins;
        /// <summary>
        /// Null when the areas differ. It is written back only when it has a value.
        /// </summary>
        public bool? DoCropOnPrinterMargins
        {
            get => _doCropOnPrinterMargins;
            set
            {
                if (_doCropOnPrinterMargins != value)
                {
                    _doCropOnPrinterMargins = value;
                    OnPropertyChanged(DoCropOnPrinterMarginsPropertyName);
                }
            }
        }

        private bool _aoiEditingActive;
        /// <summary>
        /// Mirrors the flag carried by LantavoAoiEditingChangedMessageObject messages, and is
        /// read-only for bindings.
        /// </summary>
        public bool AoiEditingActive
        {
            get => _aoiEditingActive;
            private set
            {
                if (_aoiEditingActive != value)
                {
                    _aoiEditingActive = value;
                    OnPropertyChanged(AoiEditingActivePropertyName);
                }
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards. An exception while assigning ScaleBy,
        /// including one thrown by PropertyChanged subscribers, is traced and does not reach the
        /// command source.
        /// </summary>
        private RelayCommand<LantavoScaleBy> _setScaleByCommand;
        public RelayCommand<LantavoScaleBy> SetScaleByCommand
            => _setScaleByCommand ??= new RelayCommand<LantavoScaleBy>((x) => { try { ScaleBy = x; } catch (Exception ex) { LantavoTracer.TraceException(ex); } });

        /// <summary>
        /// Same pattern for PrinterPlacement: created lazily, with exceptions traced.
        /// </summary>
        private RelayCommand<LantavoAnchorRoll> _setPrinterPlacementCommand;
        public RelayCommand<LantavoAnchorRoll> SetPrinterPlacementCommand
            => _setPrinterPlacementCommand ??= new RelayCommand<LantavoAnchorRoll>((x) => { try { PrinterPlacement = x; } catch (Exception ex) { LantavoTracer.TraceException(ex); } });

        /// <summary>
        /// Order matters here. Provider checks come first. The option lists and initial border
        /// values are prepared before the own PropertyChanged handler is attached. The first
        /// gallery build and calculation run last, so everything they use already exists.
        /// </summary>
        protected LantavoScalingPlacementViewModelBase(ILantavoPageSizeProvider pageSizeProvider,
            ILantavoScaleFactorsProvider scaleFactorsProvider, ILantavoProviders providers)
                : base(providers)
        {
            // The preset provider comes from providers, not from a parameter, so it is checked
            // here; null gives an ArgumentException.
            if (providers.ScalingPlacementPresetProvider == null)
            {
                throw new ArgumentException(nameof(providers.ScalingPlacementPresetProvider));
            }
            _pageSizeProvider = pageSizeProvider ?? throw new ArgumentNullException(nameof(pageSizeProvider));

            _scaleFactorsProvider = scaleFactorsProvider ?? throw new ArgumentNullException(nameof(scaleFactorsProvider));
            // Both ActiveListEntries collections are cast to INotifyCollectionChanged for the
            // subscriptions that follow. A collection that does not implement that interface makes
            // the cast throw InvalidCastException.
            _scalingPlacementPresetProvider = providers.ScalingPlacementPresetProvider;

            ((INotifyCollectionChanged)_pageSizeProvider.PageSizeHelperProvider.ActiveListEntries).CollectionChanged
                += PageSizeProvider_ActivePageSizesCollectionChanged;

            ((INotifyCollectionChanged)_scalingPlacementPresetProvider.ActiveListEntries).CollectionChanged
                += ScalingPlacementPresetProviderActivePresets_CollectionChanged;

            // Created before UpdateScalingPercentages fills it. The culture subscription keeps its
            // strings in the current culture afterwards.
            ScalingPercentages = new ObservableCollection<string>();
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
            UpdateScalingPercentages();

            // Assigned to the field, so no notification is raised.
            // UpdateScalingPlacementGalleryItems replaces it at the end of construction.
            _scalingPlacementGalleryItems = new ObservableCollection<GalleryItem>();

            // Written to the fields, not the properties, so no PropertyChanged fires. The
            // NonUnitaryBorder values pass through UnitaryNullableDoubleToDouble, which maps null
            // to NaN.
            _placeByBorderLeft = UnitaryNullableDoubleToDouble(LantavoUnitaryPlacementSetting.NonUnitaryBorderLeft);
            _placeByBorderRight = UnitaryNullableDoubleToDouble(LantavoUnitaryPlacementSetting.NonUnitaryBorderRight);
            _placeByBorderTop = UnitaryNullableDoubleToDouble(LantavoUnitaryPlacementSetting.NonUnitaryBorderTop);
            _placeByBorderBottom = UnitaryNullableDoubleToDouble(LantavoUnitaryPlacementSetting.NonUnitaryBorderBottom);

            // Each unknown list is copied from its base list before Undefined is added, so the
            // base lists never contain it.
            _baseOrientations = new List<LantavoOrientation>(2)
            {
                LantavoOrientation.Portrait,
                LantavoOrientation.Landscape,
            };
            _unknownOrientations = new List<LantavoOrientation>(_baseOrientations)
            {
                LantavoOrientation.Undefined,
            };

            _baseAnchorPages = new List<LantavoAnchorPage>(9)
            {
                LantavoAnchorPage.North,
                LantavoAnchorPage.NorthEast,
                LantavoAnchorPage.East,
                LantavoAnchorPage.SouthEast,
                LantavoAnchorPage.South,
                LantavoAnchorPage.SouthWest,
                LantavoAnchorPage.West,
                LantavoAnchorPage.NorthWest,
                LantavoAnchorPage.Center,
            };
            _unknownAnchorPages = new List<LantavoAnchorPage>(_baseAnchorPages)
            {
                LantavoAnchorPage.Undefined,
            };

            _baseAnchorRolls = new List<LantavoAnchorRoll>(4)
            {
                LantavoAnchorRoll.Unknown,
                LantavoAnchorRoll.Left,
                LantavoAnchorRoll.Center,
                LantavoAnchorRoll.Right,
            };
            _unknownAnchorRolls = new List<LantavoAnchorRoll>(_baseAnchorRolls)
            {
                LantavoAnchorRoll.Undefined,
            };

            // Weak registrations on the default messenger; each lambda forwards to the
            // HandleMessageObject overload for its message type. This instance also receives the
            // update messages it sends itself.
            WeakReferenceMessenger.Default.Register<object, LantavoAoiEditingChangedMessageObject>(
                this, (r, m) =>
                {
                    HandleMessageObject(m);
                });
            WeakReferenceMessenger.Default.Register<object, LantavoUpdateViewModelJobMessageObject>(
                this, (r, m) =>
                {
                    HandleMessageObject(m);
                });

            // Attached only after all fields exist. From here on, a selection change or any own
            // property change starts background work.
            SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
            PropertyChanged += LantavoScalingPlacementViewModelBase2_PropertyChanged;

            // Assigning ScalingPlacementGalleryItems here already raises PropertyChanged, so the
            // handler attached just above receives it.
            UpdateScalingPlacementGalleryItems();

            // Runs synchronously on the constructing thread; only the final property assignments
            // are posted to the dispatcher.
            CalculateValuesForUiProperties();
        }
        /// <summary>
        /// Copies the AOI editing flag. The setter raises PropertyChanged, which the own handler
        /// receives like any other change.
        /// </summary>
        private void HandleMessageObject(LantavoAoiEditingChangedMessageObject messageObject)
        {
            try
            {
                AoiEditingActive = messageObject.AoiEditingActive;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Only Layout changes trigger a recalculation, and it runs on the thread pool. Other
        /// categories, such as the Placement messages sent by the offset cases, are ignored here.
        /// </summary>
        private void HandleMessageObject(LantavoUpdateViewModelJobMessageObject messageObject)
        {
            try
            {
                if (messageObject != null
                    && messageObject.UpdateCategory == LantavoJobChangeCategory.Layout)
                {
                    _ = Task.Run(CalculateValuesForUiProperties);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Recalculates when the selection itself changes, so the controls show the new selection's
        /// common values. Other SelectedItemsHolder2 properties are ignored.
        /// </summary>
        private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedItems")
                    _ = Task.Run(CalculateValuesForUiProperties);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Write-back path for edits. The flag is read synchronously inside the raising setter.
        /// While the dispatcher block in CalculateValuesForUiProperties runs, the flag is true and
        /// nothing is scheduled. Otherwise, on the thread pool, the changed value is applied to
        /// every selected area. Then a Layout message is sent and the values are recalculated.
        /// </summary>
        private void LantavoScalingPlacementViewModelBase2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                //HACK #33089 (Reduce Calculate().ValuesForUiProperties() calls when updating LantavoJob)
                if (!_updatingUiProperties)
                    _ = Task.Run(() =>
                    {
                        // With no selected items nothing is written, no message is sent and no
                        // recalculation runs.
                        if (SelectedItemsHolder2?.SelectedItems != null && SelectedItemsHolder2.SelectedItems.Any())
                        {
                            // Read once; every case writes to this same set of areas.
                            var jobAreas = SelectedItemsHolder2?.SelectedJobAreas;
                            // Properties without a case still reach the Layout message and
                            // recalculation below when their change is not suppressed. Examples
                            // are ScalingPlacementGalleryItems, PlaceOnPagePageSizes and
                            // AoiEditingActive.
                            switch (e.PropertyName)
                            {
                                case SelectedScalingPlacementGalleryItemPropertyName:
                                    var galleryItem = SelectedScalingPlacementGalleryItem;
                                    if (galleryItem != null)
                                    {
                                        try
                                        {
                                            // Single throws InvalidOperationException when no
                                            // active preset, or more than one, has the item's key.
                                            // That exception is caught below and traced.
                                            var selectedScalingPlacementPreset = _scalingPlacementPresetProvider
                                                .ActiveListEntries.Single(p => ConvertPresetToKey(p) == galleryItem.Key);
                                            if (selectedScalingPlacementPreset?.Setting != null)
                                            {
                                                UpdateModelJobAreas(jobAreas, ja =>
                                                {
                                                    // The preset's UserSid is passed along with its
                                                    // setting.
                                                    ja.ApplyScalingPlacementSettingToJobArea(selectedScalingPlacementPreset.Setting, selectedScalingPlacementPreset.UserSid);
                                                });
                                            }
                                        }
                                        catch (InvalidOperationException ex)
                                        {
                                            LantavoTracer.TraceExceptionMessageAndType(ex);
                                            LantavoTracer.TraceThisCannotHappen("Cannot determine ScalingPlacementPreset for GalleryItem with key '{0}'.",
                                                galleryItem.Key);
                                        }
                                    }
                                    break;
                                case PlaceByBorderLeftPropertyName:
                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.PlacementSetting.Border.Left = PlaceByBorderLeft;
                                    });
                                    break;
                                case PlaceByBorderRightPropertyName:
                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.PlacementSetting.Border.Right = PlaceByBorderRight;
                                    });
                                    break;
                                case PlaceByBorderTopPropertyName:
                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.PlacementSetting.Border.Top = PlaceByBorderTop;
                                    });
                                    break;
                                case PlaceByBorderBottomPropertyName:
                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.PlacementSetting.Border.Bottom = PlaceByBorderBottom;
                                    });
                                    break;
                                case PlaceOnPagePageSizePropertyName:
                                    // A null page size, meaning no common value, is not written
                                    // back.
                                    if (PlaceOnPagePageSize != null)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.PlacementSetting.PageSizeId = PlaceOnPagePageSize.Id;
                                        });
                                    }
                                    break;
                                // The roll anchor and placement mode go to helpers on the area
                                // collection instead of UpdateModelJobAreas. So this method does
                                // not call CalculateEffectiveScalingPlacement2 for these two
                                // itself.
                                case PrinterPlacementPropertyName:
                                    jobAreas.PropagateAnchorRoll(PrinterPlacement);
                                    break;
                                case PlacementModePropertyName:
                                    jobAreas.PropagatePlacementMode(PlacementMode);
                                    break;
                                case ScaleByPropertyName:
                                    // Example: switching to ShortEdge or Undefined leaves
                                    // DoFitToPlacementPage as it is, while any other ScaleBy sets
                                    // it to false in each area.
                                    bool setDoFitToPlacementPageToFalse = (ScaleBy != LantavoScaleBy.Undefined) && (ScaleBy != LantavoScaleBy.ShortEdge);

                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.ScalingSetting.ScaleBy = ScaleBy;
                                        if (setDoFitToPlacementPageToFalse)
                                            ja.ScalingSetting.DoFitToPlacementPage = false;
                                    });
                                    break;
                                // Literal text of AnchorPagePropertyName, which is static readonly
                                // and so cannot be a case label.
                                case "AnchorPage":
                                    jobAreas.PropagateAnchorPage(AnchorPage);
                                    break;
                                // Literal text of the static readonly
                                // PageSizeOrientationPropertyName.
                                case "PageSizeOrientation":
                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.PlacementSetting.PageSizeOrientation = PageSizeOrientation;
                                    });
                                    break;
                                case ScaleToPageDoFitToPlacementPagePropertyName:
                                    if (ScaleToPageDoFitToPlacementPage.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.DoFitToPlacementPage = ScaleToPageDoFitToPlacementPage.Value;
                                        });
                                    }
                                    break;
                                case ScaleToPagePageSizePropertyName:
                                    if (ScaleToPagePageSize != null)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.PageSizeId = ScaleToPagePageSize.Id;
                                        });
                                    }
                                    break;
                                // These literals mirror the static readonly
                                // UnitaryScalingSetting*PropertyName values. A null value means no
                                // common value and skips the write.
                                case "UnitaryScalingSettingHeight":
                                    if (UnitaryScalingSettingHeight.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.Height = UnitaryScalingSettingHeight.Value;
                                        });
                                    }
                                    break;
                                case "UnitaryScalingSettingWidth":
                                    if (UnitaryScalingSettingWidth.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.Width = UnitaryScalingSettingWidth.Value;
                                        });
                                    }
                                    break;
                                case "UnitaryScalingSettingFactor":
                                    UpdateModelJobAreas(jobAreas, ja =>
                                    {
                                        ja.ScalingSetting.Factor = UnitaryScalingSettingFactor;
                                    });
                                    break;
                                case "UnitaryScalingSettingShortEdge":
                                    if (UnitaryScalingSettingShortEdge.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.ShortEdge = UnitaryScalingSettingShortEdge.Value;
                                        });
                                    }
                                    break;
                                case "UnitaryScalingSettingLongEdge":
                                    if (UnitaryScalingSettingLongEdge.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.LongEdge = UnitaryScalingSettingLongEdge.Value;
                                        });
                                    }
                                    break;
                                case "DoReducingOnly":
                                    if (DoReducingOnly.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.ScalingSetting.DoReducingOnly = DoReducingOnly.Value;
                                        });
                                    }
                                    break;
                                // A change of either the mode or the magnitude recomputes the
                                // signed offset. Example: DisplayHorizontalOffset 5 with mode
                                // Right gives -5, and with Left it gives 5. NaN, meaning no common
                                // value, writes nothing.
                                case SelectedHorizontalOffsetModePropertyName:
                                case DisplayHorizontalOffsetPropertyName:
                                    if (!double.IsNaN(DisplayHorizontalOffset))
                                    {
                                        var offsetHorizontal = (SelectedHorizontalOffsetMode == LantavoHorizontalAlignment.Right ? -1 : +1) * DisplayHorizontalOffset;
                                        // A non-zero offset first sets the panel mode to Panel on
                                        // every area and announces a Placement change. A zero
                                        // offset is written without that step.
                                        if (offsetHorizontal != 0)
                                        {
                                            UpdateModelJobAreas(jobAreas, ja =>
                                            {
                                                ja.PanelSetting.HorizontalPanelMode = LantavoPanelMode.Panel;
                                            });
                                            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Placement));
                                        }

                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.PlacementSetting.Offset.Horizontal = offsetHorizontal;
                                        });
                                    }
                                    break;
                                // Mirror of the horizontal case: Bottom gives a negative offset,
                                // and any other mode a positive one.
                                case SelectedVerticalOffsetModePropertyName:
                                case DisplayVerticalOffsetPropertyName:
                                    if (!double.IsNaN(DisplayVerticalOffset))
                                    {
                                        var offsetVertical = (SelectedVerticalOffsetMode == LantavoVerticalAlignment.Bottom ? -1 : +1) * DisplayVerticalOffset;
                                        if (offsetVertical != 0)
                                        {
                                            UpdateModelJobAreas(jobAreas, ja =>
                                            {
                                                ja.PanelSetting.HorizontalPanelMode = LantavoPanelMode.Panel;
                                            });
                                            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Placement));
                                        }

                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.PlacementSetting.Offset.Vertical = offsetVertical;
                                        });
                                    }
                                    break;
                                case "DoCropOnPrinterMargins":
                                    if (DoCropOnPrinterMargins.HasValue)
                                    {
                                        UpdateModelJobAreas(jobAreas, ja =>
                                        {
                                            ja.PlacementSetting.DoCropOnPrinterMargins = DoCropOnPrinterMargins.Value;
                                        });
                                    }
                                    break;
                            }

                            // Sent after handled and unhandled properties alike, so other
                            // listeners refresh. This instance is registered for this message too,
                            // so HandleMessageObject schedules one more recalculation.
                            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Layout));
                            // Reads the model again after the write, so the controls show the
                            // combined values the areas now hold.
                            CalculateValuesForUiProperties();
                        }
                    });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only raises PropertyChanged again for the live PlaceOnPagePageSizes list, on the
        /// dispatcher.
        /// </summary>
        private void PageSizeProvider_ActivePageSizesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        OnPropertyChanged(nameof(PlaceOnPagePageSizes));
                    });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Rebuilds the gallery on the dispatcher from the new preset list, keeping the selection
        /// by key. It then sends a Global Layout message for the current job, which this instance
        /// also receives and answers by recalculating.
        /// </summary>
        private void ScalingPlacementPresetProviderActivePresets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateScalingPlacementGalleryItems();
                    WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Layout, LantavoJobChangeRange.Global));
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Only a CurrentCulture change matters. The percentage strings are rebuilt on the
        /// dispatcher because GetScalingPercentage formats them with that culture.
        /// </summary>
        private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
                {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateScalingPercentages);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Applies the change to each area in parallel and recalculates that area's effective
        /// scaling and placement right after, so the action must touch only the area it is given.
        /// Parallel.ForEach returns once all areas are done, so the message and recalculation that
        /// follow see every update.
        /// </summary>
        private static void UpdateModelJobAreas(IEnumerable<LantavoJobArea> jobAreas, Action<LantavoJobArea> updateAction)
        {
            Parallel.ForEach(jobAreas, jobArea =>
            {
                updateAction.Invoke(jobArea);
                jobArea.CalculateEffectiveScalingPlacement2(true);
            });
        }

        /// <summary>
        /// Reads IsEditable, PlacementMode, ScaleBy and ScaleToPageDoFitToPlacementPage, so it must
        /// run after these are assigned. Example: editable, Page mode, ScaleBy SameSize and fit
        /// true. ScaleBy is disabled because fit is true in Page mode. All three placement groups
        /// are disabled, and so inactive, because of SameSize. Fit-to-page and reduce-only stay
        /// enabled.
        /// </summary>
        private void UpdateScalingPlacementStates()
        {
            var isEditable = SelectedItemsHolder2.IsEditable;
            ScaleByIsEnabled = isEditable && !(PlacementMode == LantavoPlacementMode.Page && ScaleToPageDoFitToPlacementPage == true);

            var scalable = isEditable && ScaleBy != LantavoScaleBy.SameSize;
            PlaceOnPrinterIsEnabled = scalable;
            PlaceOnPageIsEnabled = scalable;
            PlaceByBorderIsEnabled = scalable;

            PlaceOnPrinterIsActive = PlaceOnPrinterIsEnabled && (PlacementMode == LantavoPlacementMode.Printer);
            PlaceOnPageIsActive = PlaceOnPageIsEnabled && (PlacementMode == LantavoPlacementMode.Page);
            PlaceByBorderIsActive = PlaceByBorderIsEnabled && (PlacementMode == LantavoPlacementMode.Border);

            // These two depend only on the mode and the fit flag, not on IsEditable or ScaleBy.
            ScaleToPageDoFitToPlacementPageIsEnabled = (PlacementMode == LantavoPlacementMode.Page);
            DoReducingOnlyIsEnabled = (PlacementMode == LantavoPlacementMode.Page) && (ScaleToPageDoFitToPlacementPage == true);
        }

        /// <summary>
        /// The merging runs on the calling thread, a pool thread or the constructor. It
        /// recalculates each selected area and merges them into common scaling and placement
        /// settings plus a matching preset. It also prepares the offsets and the gallery selection.
        /// All property assignments are then posted to the dispatcher in one block.
        /// </summary>
        private void CalculateValuesForUiProperties()
        {
            LantavoScalingPlacementPreset currentScalingPlacementPreset = null;
            LantavoUnitaryScalingSetting currentUnitaryScalingSetting = null;
            LantavoUnitaryPlacementSetting currentUnitaryPlacementSetting = null;

            // ToList takes a snapshot, so the selection is enumerated once. A null or empty
            // selection leaves all three values null, and every property then takes its
            // no-common-value form.
            var jobAreas = SelectedItemsHolder2.SelectedJobAreas?.ToList();
            if (jobAreas != null && jobAreas.Count > 0)
            {
                foreach (var jobArea in jobAreas)
                {
                    // Effective values are refreshed first, so the merged settings reflect the
                    // current model.
                    jobArea.CalculateEffectiveScalingPlacement(true);
                }

                currentUnitaryScalingSetting = jobAreas.CalculateUnitaryScalingSettingForUpdate();
                currentUnitaryPlacementSetting = jobAreas.CalculateUnitaryPlacementSettingForUpdate();
                var currentUnitaryScalingPlacementPresetUserSid = jobAreas.CalculateUnitaryScalingPlacementPresetUserSid();
                currentScalingPlacementPreset = LantavoJobItemHelperStatic.CalculateUnitaryScalingPlacementPreset(
                    Providers.ScalingPlacementPresetProvider,
                    currentUnitaryScalingSetting, currentUnitaryPlacementSetting, currentUnitaryScalingPlacementPresetUserSid);
            }

            // Splits the signed offset into a mode and a magnitude. Example: -12.5 gives Right and
            // 12.5, 3 gives Left and 3, and 0 counts as Left. Null or NaN gives Undefined and NaN.
            var offsetHorizontal = currentUnitaryPlacementSetting?.OffsetHorizontal;
            var newHorizontalOffsetMode = LantavoHorizontalAlignment.Undefined;
            var newDisplayHorizontalOffset = double.NaN;
            if (offsetHorizontal != null && !double.IsNaN(offsetHorizontal.Value))
            {
                newHorizontalOffsetMode = (offsetHorizontal.Value < 0) ? LantavoHorizontalAlignment.Right : LantavoHorizontalAlignment.Left;
                newDisplayHorizontalOffset = Math.Abs(offsetHorizontal.Value);
            }
            // Vertical works the same way: negative means Bottom, and zero or positive means Top.
            var offsetVertical = currentUnitaryPlacementSetting?.OffsetVertical;
            var newVerticalOffsetMode = LantavoVerticalAlignment.Undefined;
            var newDisplayVerticalOffset = double.NaN;
            if (offsetVertical != null && !double.IsNaN(offsetVertical.Value))
            {
                newVerticalOffsetMode = (offsetVertical.Value < 0) ? LantavoVerticalAlignment.Bottom : LantavoVerticalAlignment.Top;
                newDisplayVerticalOffset = Math.Abs(offsetVertical.Value);
            }

            // Stays null when no preset matches or no gallery item carries the preset's key.
            GalleryItem selectedScalingPlacementGalleryItem = null;
            if (currentScalingPlacementPreset != null)
            {
                selectedScalingPlacementGalleryItem = _scalingPlacementGalleryItems.FirstOrDefault(g => ConvertPresetToKey(currentScalingPlacementPreset) == g.Key);
            }

            // Every assignment happens in this dispatcher block with _updatingUiProperties set, so
            // the PropertyChanged handler does not write them back. The flag is cleared only at
            // the end of the block.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                //HACK #33089 (Reduce Calculate().ValuesForUiProperties() calls when updating LantavoJob)
                _updatingUiProperties = true;

                // Without a common scaling setting, each scaling property takes its no-common
                // form: Undefined, null or NonUnitaryFactor.
                ScaleBy = currentUnitaryScalingSetting?.ScaleBy ?? LantavoScaleBy.Undefined;
                ScaleToPagePageSize = currentUnitaryScalingSetting != null
                    ? _pageSizeProvider.PageSizeHelperProvider.FindActiveListEntryById(currentUnitaryScalingSetting.PageSizeId) : null;
                ScaleToPageDoFitToPlacementPage = currentUnitaryScalingSetting?.DoFitToPlacementPage;
                UnitaryScalingSettingHeight = currentUnitaryScalingSetting?.Height;
                UnitaryScalingSettingWidth = currentUnitaryScalingSetting?.Width;
                UnitaryScalingSettingFactor = currentUnitaryScalingSetting != null ? currentUnitaryScalingSetting.Factor : LantavoUnitaryScalingSetting.NonUnitaryFactor;
                UnitaryScalingSettingShortEdge = currentUnitaryScalingSetting?.ShortEdge;
                UnitaryScalingSettingLongEdge = currentUnitaryScalingSetting?.LongEdge;
                if (currentUnitaryScalingSetting != null)
                {
                    // Matched as text, so the factor must format exactly like an entry of
                    // ScalingPercentages; a factor not in the list leaves the selection null.
                    var factorAsString = GetScalingPercentage(currentUnitaryScalingSetting.Factor);
                    SelectedScalingPercentage = ScalingPercentages.FirstOrDefault(x => x == factorAsString);
                }
                else
                {
                    SelectedScalingPercentage = string.Empty;
                }

                // Border values become NaN where no common value exists.
                PlaceByBorderLeft = UnitaryNullableDoubleToDouble(currentUnitaryPlacementSetting?.BorderLeft);
                PlaceByBorderRight = UnitaryNullableDoubleToDouble(currentUnitaryPlacementSetting?.BorderRight);
                PlaceByBorderTop = UnitaryNullableDoubleToDouble(currentUnitaryPlacementSetting?.BorderTop);
                PlaceByBorderBottom = UnitaryNullableDoubleToDouble(currentUnitaryPlacementSetting?.BorderBottom);
                PlaceOnPagePageSize = currentUnitaryPlacementSetting != null
                    ? _pageSizeProvider.PageSizeHelperProvider.FindActiveListEntryById(currentUnitaryPlacementSetting.PageSizeId) : null;
                // The option lists are recomputed next to their values. AnchorByPages and
                // PlaceOnPagePageSizeOrientations take the value assigned just before them, so
                // that value must be set first.
                AnchorByRolls = GetValidAnchorRollContents();
                PrinterPlacement = currentUnitaryPlacementSetting?.AnchorRoll ?? LantavoAnchorRoll.Undefined;
                AnchorPage = currentUnitaryPlacementSetting?.AnchorPage ?? LantavoAnchorPage.Undefined;
                AnchorByPages = GetValidAnchorPageContents(AnchorPage);
                PageSizeOrientation = currentUnitaryPlacementSetting?.PageSizeOrientation ?? LantavoOrientation.Undefined;
                PlaceOnPagePageSizeOrientations = GetValidOrientationContents(PageSizeOrientation);
                PlacementMode = currentUnitaryPlacementSetting?.PlacementMode ?? LantavoPlacementMode.Undefined;
                DoReducingOnly = currentUnitaryScalingSetting?.DoReducingOnly;

                DoCropOnPrinterMargins = currentUnitaryPlacementSetting?.DoCropOnPrinterMargins;

                // Called after the values it reads have been assigned.
                UpdateScalingPlacementStates();

                // Each mode is set before its magnitude.
                SelectedVerticalOffsetMode = newVerticalOffsetMode;
                DisplayVerticalOffset = newDisplayVerticalOffset;
                SelectedHorizontalOffsetMode = newHorizontalOffsetMode;
                DisplayHorizontalOffset = newDisplayHorizontalOffset;

                // Set last. Null clears the gallery selection when the areas match no preset.
                SelectedScalingPlacementGalleryItem = selectedScalingPlacementGalleryItem;

                //HACK #33089 (Reduce Calculate().ValuesForUiProperties() calls when updating LantavoJob)
                _updatingUiProperties = false;
            });
        }
        /// <summary>
        /// Returns the list to show, or null to keep the current one, which the setter ignores. If
        /// there is no current list, the base list is chosen for any value. For Undefined, the
        /// unknown list is chosen only when the current list lacks Undefined. For other values, the
        /// base list is chosen only when the current list contains Undefined. Example: Undefined
        /// over the base list gives the unknown list, and Portrait afterwards gives the base list
        /// back.
        /// </summary>
        private IEnumerable<LantavoOrientation> GetValidOrientationContents(LantavoOrientation pageSizeOrientation)
        {
            List<LantavoOrientation> newContents = null;

            if (pageSizeOrientation == LantavoOrientation.Undefined)
            {
                if (_placeOnPagePageSizeOrientations != null)
                {
                    if (!_placeOnPagePageSizeOrientations.Any(x => x == LantavoOrientation.Undefined))
                        newContents = _unknownOrientations;
                }
                else
                    newContents = _baseOrientations;
            }
            else
            {
                if (_placeOnPagePageSizeOrientations != null)
                {
                    if (_placeOnPagePageSizeOrientations.Any(x => x == LantavoOrientation.Undefined))
                        newContents = _baseOrientations;
                }
                else
                    newContents = _baseOrientations;
            }

            return newContents;
        }
        /// <summary>
        /// Same rules for anchor pages: Undefined is offered only while the value is Undefined and
        /// a list was already shown, and null means keep the current list.
        /// </summary>
        private IEnumerable<LantavoAnchorPage> GetValidAnchorPageContents(LantavoAnchorPage anchorPage)
        {
            List<LantavoAnchorPage> newContents = null;

            if (anchorPage == LantavoAnchorPage.Undefined)
            {
                if (_anchorByPages != null)
                {
                    if (!_anchorByPages.Any(x => x == LantavoAnchorPage.Undefined))
                        newContents = _unknownAnchorPages;
                }
                else
                    newContents = _baseAnchorPages;
            }
            else
            {
                if (_anchorByPages != null)
                {
                    if (_anchorByPages.Any(x => x == LantavoAnchorPage.Undefined))
                        newContents = _baseAnchorPages;
                }
                else
                    newContents = _baseAnchorPages;
            }

            return newContents;
        }
        /// <summary>
        /// Same rules for rolls, but the value is read from PrinterPlacement instead of a
        /// parameter.
        /// </summary>
        private IEnumerable<LantavoAnchorRoll> GetValidAnchorRollContents()
        {
            List<LantavoAnchorRoll> newContents = null;

            if (PrinterPlacement == LantavoAnchorRoll.Undefined)
            {
                if (_anchorByRolls != null)
                {
                    if (!_anchorByRolls.Any(x => x == LantavoAnchorRoll.Undefined))
                        newContents = _unknownAnchorRolls;
                }
                else
                    newContents = _baseAnchorRolls;
            }
            else
            {
                if (_anchorByRolls != null)
                {
                    if (_anchorByRolls.Any(x => x == LantavoAnchorRoll.Undefined))
                        newContents = _baseAnchorRolls;
                }
                else
                    newContents = _baseAnchorRolls;
            }

            return newContents;
        }

        /// <summary>
        /// Rebuilds the gallery and restores the selection by key, because the new items are
        /// different objects. With no previous selection, or a key that no longer exists, the
        /// selection ends as null.
        /// </summary>
        private void UpdateScalingPlacementGalleryItems()
        {
            var selectedKey = SelectedScalingPlacementGalleryItem?.Key;

            ScalingPlacementGalleryItems =
                GenerateScalingPlacementGalleryItems(_scalingPlacementPresetProvider.ActiveListEntries);

            SelectedScalingPlacementGalleryItem =
                selectedKey != null
                    ? ScalingPlacementGalleryItems?.FirstOrDefault(item => item.Key == selectedKey)
                    : null;
        }

        /// <summary>
        /// Returns null for a null input, and otherwise one item per preset in enumeration order.
        /// An empty preset list gives an empty collection.
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S3400:Methods should not return constants", Justification = "No constants here")]
        private static ObservableCollection<GalleryItem> GenerateScalingPlacementGalleryItems(IEnumerable<LantavoScalingPlacementPreset> scalingPlacementPresets)
        {
            if (scalingPlacementPresets == null)
                return null;

            var galleryItems = new ObservableCollection<GalleryItem>();
            int galleryItemIndex = 0;
            foreach (var preset in scalingPlacementPresets)
            {
                // Cycles from 0 to 3 by position, so the sixth preset (index 5) gets 1. It is
                // passed as the format argument when the image URI is built.
                var iconId = (galleryItemIndex % 4);
                ImageSource image = new BitmapImage(
                    new Uri(LantavoNewToolsPortable.InvariantFormat(
                    "pack://application:,,,/VelbeNia;component/Views/Images/16/preset_scaling_16.png",
                        iconId)));

                galleryItems.Add(CreateScalingPlacementGalleryItem(preset, image));
                galleryItemIndex++;
            }

            return galleryItems;
        }

        /// <summary>
        /// The key is the preset's id string from ConvertPresetToKey, the same form used to find
        /// items and presets again.
        /// </summary>
        private static GalleryItem CreateScalingPlacementGalleryItem(LantavoScalingPlacementPreset preset, ImageSource image)
        {
            return new GalleryItem()
            {
                Key = ConvertPresetToKey(preset),
                Text = preset.DisplayName,
                Image = image
            };
        }

        /// <summary>
        /// Formats with the invariant culture, so keys don't depend on the user's culture; a null
        /// preset gives null.
        /// </summary>
        private static string ConvertPresetToKey(LantavoScalingPlacementPreset preset)
        {
            return preset?.Id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Refills the existing ScalingPercentages instance, so bindings see collection changes
        /// rather than a new property value.
        /// </summary>
        private void UpdateScalingPercentages()
        {
            ReplaceAllScalingPercentages(ScalingPercentages, _scaleFactorsProvider.ScaleFactors);
        }

        /// <summary>
        /// Clears the target, then adds one formatted string per factor in the given order,
        /// duplicates included. If either argument is null, nothing changes and the old entries
        /// stay.
        /// </summary>
        [SuppressMessage("Major Bug", "S2955:Generic parameters not constrained to reference types should not be compared to \"null\"", Justification = "No nulls here")]
        public static void ReplaceAllScalingPercentages(ICollection<string> scalingPercentages, IEnumerable<double> scalingFactors)
        {
            if (scalingPercentages == null || scalingFactors == null)
                return;

            scalingPercentages.Clear();
            foreach (var scalingFactor in scalingFactors)
            {
                scalingPercentages.Add(GetScalingPercentage(scalingFactor));
            }
        }

        /// <summary>
        /// Formats through the Percentage1 unit of the current conversion system in
        /// LantavoLocalization's current culture. The same factor can therefore give different text
        /// after a culture change.
        /// </summary>
        public static string GetScalingPercentage(double scalingFactor)
        {
            var result = LantavoConversion.CurrentSystem.Percentage1.MakeValueStringFromStandard(scalingFactor, false, LantavoLocalization.CurrentCulture.Culture);
            return result;
        }

        /// <summary>
        /// Maps null, meaning no common value, to NaN, the form the double border properties use
        /// instead.
        /// </summary>
        private static double UnitaryNullableDoubleToDouble(double? nullableDouble)
        {
            return nullableDouble == null ? double.NaN : nullableDouble.Value;
        }

        /// <summary>
        /// Detaches the preset and page-size collection handlers, the static culture handler and
        /// the AOI editing registration, then lets the base class clean up. The static
        /// LantavoLocalization event would otherwise keep this instance reachable.
        /// </summary>
        public override void Cleanup()
        {
            //Remote the handlers the other way around the direction the messages are "sended" and "registered"
            ((INotifyCollectionChanged)_scalingPlacementPresetProvider.ActiveListEntries).CollectionChanged -=
                    ScalingPlacementPresetProviderActivePresets_CollectionChanged;

            // The page-size list is checked for null before the cast and the removal.
            if (_pageSizeProvider != null && _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries != null)
            {
                ((INotifyCollectionChanged)_pageSizeProvider.PageSizeHelperProvider.ActiveListEntries).CollectionChanged -=
                    PageSizeProvider_ActivePageSizesCollectionChanged;
            }

            LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;

            WeakReferenceMessenger.Default.Unregister<LantavoAoiEditingChangedMessageObject>(this);

            base.Cleanup();
        }
    }
}
