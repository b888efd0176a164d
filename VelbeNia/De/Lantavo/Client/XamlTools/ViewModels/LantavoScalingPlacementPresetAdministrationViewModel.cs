/*
 * Holds the editable state of one scaling-and-placement preset and validates it. The base preset
 * administration class loads a preset through CopyDataToViewModelFromItem, validates it with
 * CheckDataOfViewModel and writes it back through CopyDataFromViewModelToItem; a null preset loads
 * defaults. Each setter raises PropertyChanged only when the value really changes. The setters for
 * ScaleByMethod, PlacementMode, ScaleToPageDoFitToPlacementPage and PlaceOnPagePageSize also keep
 * scaling and placement consistent: on-page placement with fitting forces ToPage scaling with the
 * placement page size. Every notification this object raises is handled by This_PropertyChanged,
 * which copies the current state into a new setting and applies it to the preview page. That
 * preview page is rebuilt each time the job info holder reports a new selected page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Helpers;

using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor for a LantavoScalingPlacementPreset. It keeps one scaling method with a value for
    /// each method, and one placement mode with values for each mode. Values for methods and modes
    /// that are not selected are kept, so switching back to a method finds its old value again.
    /// </summary>
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoScalingPlacementPresetAdministrationViewModel : LantavoGenericPreviewAwarePresetAdministrationViewModel<LantavoScalingPlacementPreset>
    {
        #region Private Member

        /// <summary>
        /// Passed to CreateJobFileStructureWithInitialization when the preview page is built from
        /// the selected page's job file.
        /// </summary>
        private readonly ILantavoProviders _providers;

        /// <summary>
        /// Supplies the active page size list, the first entry used for new presets, and the lookup
        /// by stored id when a preset is loaded.
        /// </summary>
        private readonly ILantavoPageSizeProvider _pageSizeProvider;
        /// <summary>
        /// Its ScaleFactors are turned into the ScalingPercentages strings.
        /// </summary>
        private readonly ILantavoScaleFactorsProvider _scaleFactorsProvider;

        /// <summary>
        /// The holder this instance is currently subscribed to. RegisterJobInfoHolder keeps it so
        /// it can unsubscribe from the old holder before subscribing to a new one.
        /// </summary>
        private LantavoJobInfoHolderWithSelectedJobPage _lastJobInfoHolder;

        #endregion Private Member

        #region Properties

        /// <summary>
        /// Created once in the constructor and refilled in place by UpdateScalingPercentages. This
        /// happens at construction and whenever the culture changes, so bindings keep the same
        /// collection instance.
        /// </summary>
        public ObservableCollection<String> ScalingPercentages { get; }

        #region SelectedHorizontalOffsetMode

        /// <summary>
        /// The <see cref="SelectedHorizontalOffsetMode" /> property's name.
        /// </summary>
        public const String SelectedHorizontalOffsetModePropertyName = "SelectedHorizontalOffsetMode";

        /// <summary>
        /// Left or Right. Together with HorizontalOffset it encodes the sign of the stored
        /// horizontal offset: Right stands for a negative stored value.
        /// </summary>
        private LantavoHorizontalAlignment _selectedHorizontalOffsetMode;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoHorizontalAlignment SelectedHorizontalOffsetMode
        {
            get { return _selectedHorizontalOffsetMode; }

            set
            {
                // The equality guard matters more than usual here. Every notification triggers a
                // preview refresh in This_PropertyChanged, so setting an unchanged value raises
                // nothing and applies nothing.
                if (_selectedHorizontalOffsetMode == value)
                {
                    return;
                }

                _selectedHorizontalOffsetMode = value;

                OnPropertyChanged(SelectedHorizontalOffsetModePropertyName);
            }
        }

        #endregion

        #region SelectedVerticalOffsetMode

        /// <summary>
        /// The <see cref="SelectedVerticalOffsetMode" /> property's name.
        /// </summary>
        public const String SelectedVerticalOffsetModePropertyName = "SelectedVerticalOffsetMode";

        /// <summary>
        /// Top or Bottom. Together with VerticalOffset it encodes the sign of the stored vertical
        /// offset: Bottom stands for a negative stored value.
        /// </summary>
        private LantavoVerticalAlignment _selectedVerticalOffsetMode;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoVerticalAlignment SelectedVerticalOffsetMode
        {
            get { return _selectedVerticalOffsetMode; }

            set
            {
                if (_selectedVerticalOffsetMode == value)
                {
                    return;
                }

                _selectedVerticalOffsetMode = value;

                OnPropertyChanged(SelectedVerticalOffsetModePropertyName);
            }
        }

        #endregion

        #region ScaleBy

#region ScaleByMethod

        /// <summary>
        /// The <see cref="ScaleByMethod" /> property's name.
        /// </summary>
        public const String ScaleByMethodPropertyName = "ScaleByMethod";

        /// <summary>
        /// Chooses which of the per-method values CheckScalingInput checks. It starts as None,
        /// which fails validation until a preset or the defaults are copied in.
        /// </summary>
        private LantavoScaleBy _scaleByMethod;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoScaleBy ScaleByMethod
        {
            get { return _scaleByMethod; }

            set
            {
                if (value == _scaleByMethod)
                {
                    return;
                }

                _scaleByMethod = value;

                OnPropertyChanged(ScaleByMethodPropertyName);
                // The Is*Method flags are computed from ScaleByMethod and raise no notification of
                // their own. Each one has to be raised here, or radio-style bindings would keep
                // showing the old method.
                OnPropertyChanged(IsScaleByWidthMethodPropertyName);
                OnPropertyChanged(IsScaleByHeightMethodPropertyName);
                OnPropertyChanged(IsScaleByShortEdgeMethodPropertyName);
                OnPropertyChanged(IsScaleByLongEdgeMethodPropertyName);
                OnPropertyChanged(IsScaleByFactorMethodPropertyName);
                OnPropertyChanged(IsScaleToPageMethodPropertyName);
                OnPropertyChanged(IsScaleToMaximumMethodPropertyName);

                // IsScaleToPageOptionsEnabled depends on IsScaleToPageMethod, so the enable flags
                // have to be re-evaluated after every method change.
                RaiseCommonPropertyChanged();
            }
        }

        #endregion

        #region ScaleByWidthWidth

        /// <summary>
        /// The <see cref="ScaleByWidthWidth" /> property's name.
        /// </summary>
        public const String ScaleByWidthWidthPropertyName = "ScaleByWidthWidth";

        /// <summary>
        /// Checked only while ScaleByMethod is ByWidth, where it must be greater than 0.
        /// </summary>
        private Double _scaleByWidthWidth;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double ScaleByWidthWidth
        {
            get { return _scaleByWidthWidth; }

            set
            {
                if (_scaleByWidthWidth == value)
                {
                    return;
                }

                _scaleByWidthWidth = value;

                OnPropertyChanged(ScaleByWidthWidthPropertyName);
            }
        }

        #endregion

        #region ScaleByHeightHeight

        /// <summary>
        /// The <see cref="ScaleByHeightHeight" /> property's name.
        /// </summary>
        public const String ScaleByHeightHeightPropertyName = "ScaleByHeightHeight";

        /// <summary>
        /// Checked only while ScaleByMethod is ByHeight, where it must be greater than 0.
        /// </summary>
        private Double _scaleByHeightHeight;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double ScaleByHeightHeight
        {
            get { return _scaleByHeightHeight; }

            set
            {
                if (_scaleByHeightHeight == value)
                {
                    return;
                }

                _scaleByHeightHeight = value;

                OnPropertyChanged(ScaleByHeightHeightPropertyName);
            }
        }

        #endregion

        #region ScaleByShortEdgeShortEdge

        /// <summary>
        /// The <see cref="ScaleByShortEdgeShortEdge" /> property's name.
        /// </summary>
        public const String ScaleByShortEdgeShortEdgePropertyName = "ScaleByShortEdgeShortEdge";

        /// <summary>
        /// Checked only while ScaleByMethod is ByShortEdge, where it must be greater than 0.
        /// </summary>
        private Double _scaleByShortEdgeShortEdge;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double ScaleByShortEdgeShortEdge
        {
            get { return _scaleByShortEdgeShortEdge; }

            set
            {
                if (_scaleByShortEdgeShortEdge == value)
                {
                    return;
                }

                _scaleByShortEdgeShortEdge = value;

                OnPropertyChanged(ScaleByShortEdgeShortEdgePropertyName);
            }
        }

        #endregion

        #region ScaleByLongEdgeLongEdge

        /// <summary>
        /// The <see cref="ScaleByLongEdgeLongEdge" /> property's name.
        /// </summary>
        public const String ScaleByLongEdgeLongEdgePropertyName = "ScaleByLongEdgeLongEdge";

        /// <summary>
        /// Checked only while ScaleByMethod is ByLongEdge, where it must be greater than 0.
        /// </summary>
        private Double _scaleByLongEdgeLongEdge;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double ScaleByLongEdgeLongEdge
        {
            get { return _scaleByLongEdgeLongEdge; }

            set
            {
                if (_scaleByLongEdgeLongEdge == value)
                {
                    return;
                }

                _scaleByLongEdgeLongEdge = value;

                OnPropertyChanged(ScaleByLongEdgeLongEdgePropertyName);
            }
        }

        #endregion

        #region ScaleByFactorFactor

        /// <summary>
        /// The <see cref="ScaleByFactorFactor" /> property's name.
        /// </summary>
        public const String ScaleByFactorFactorPropertyName = "ScaleByFactorFactor";

        /// <summary>
        /// Checked only while ScaleByMethod is ByFactor, where it must be greater than 0. Code that
        /// switches to ByFactor automatically replaces a value of 0 or less with 1.0.
        /// </summary>
        private Double _scaleByFactorFactor;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double ScaleByFactorFactor
        {
            get { return _scaleByFactorFactor; }

            set
            {
                if (_scaleByFactorFactor == value)
                {
                    return;
                }

                _scaleByFactorFactor = value;

                OnPropertyChanged(ScaleByFactorFactorPropertyName);
            }
        }

        #endregion

#region ScaleToPagePageSize

        /// <summary>
        /// The <see cref="ScaleToPagePageSize" /> property's name.
        /// </summary>
        public const String ScaleToPagePageSizePropertyName = "ScaleToPagePageSize";

        /// <summary>
        /// Target page for ToPage scaling. While placing on a page with fitting enabled, it mirrors
        /// PlaceOnPagePageSize. It is saved by Id, and 0 is written when it is null.
        /// </summary>
        private LantavoPageSize _scaleToPagePageSize;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoPageSize ScaleToPagePageSize
        {
            get { return _scaleToPagePageSize; }

            set
            {
                if (value == _scaleToPagePageSize)
                {
                    return;
                }

                _scaleToPagePageSize = value;

                OnPropertyChanged(ScaleToPagePageSizePropertyName);
            }
        }

        #endregion

        #region ScaleToPageOrientation

        /// <summary>
        /// The <see cref="ScaleToPageOrientation" /> property's name.
        /// </summary>
        public const String ScaleToPageOrientationPropertyName = "ScaleToPageOrientation";

        /// <summary>
        /// For ToPage scaling, CheckScalingInput rejects both None and Synchronous.
        /// </summary>
        private LantavoOrientation _scaleToPageOrientation;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoOrientation ScaleToPageOrientation
        {
            get { return _scaleToPageOrientation; }

            set
            {
                if (_scaleToPageOrientation == value)
                {
                    return;
                }

                _scaleToPageOrientation = value;

                OnPropertyChanged(ScaleToPageOrientationPropertyName);
            }
        }

        #endregion

        #region ScaleToPageAnchor

        /// <summary>
        /// The <see cref="ScaleToPageAnchor" /> property's name.
        /// </summary>
        public const String ScaleToPageAnchorPropertyName = "ScaleToPageAnchor";

        /// <summary>
        /// None makes CheckContentEqualsScaleToPageBase fail, and with it both ToPage validation
        /// and fit-to-placement validation.
        /// </summary>
        private LantavoAnchorPage _scaleToPageAnchor;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoAnchorPage ScaleToPageAnchor
        {
            get { return _scaleToPageAnchor; }

            set
            {
                if (_scaleToPageAnchor == value)
                {
                    return;
                }

                _scaleToPageAnchor = value;

                OnPropertyChanged(ScaleToPageAnchorPropertyName);
            }
        }

        #endregion

        #region ScaleToPageDoCrop

        /// <summary>
        /// The <see cref="ScaleToPageDoCrop" /> property's name.
        /// </summary>
        public const String ScaleToPageDoCropPropertyName = "ScaleToPageDoCrop";

        /// <summary>
        /// Null means the flag was never assigned. The getter then reports false, but
        /// CheckContentEqualsScaleToPageBase tests HasValue, so a fresh instance fails validation
        /// until a preset or the defaults assign it.
        /// </summary>
        private Boolean? _scaleToPageDoCrop;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Boolean ScaleToPageDoCrop
        {
            get { return _scaleToPageDoCrop.GetValueOrDefault(); }

            set
            {
                // This compares a Boolean? with a Boolean, so null never equals false. The first
                // assignment of false after construction therefore still stores the value and
                // raises a notification.
                if (_scaleToPageDoCrop == value)
                {
                    return;
                }

                _scaleToPageDoCrop = value;

                OnPropertyChanged(ScaleToPageDoCropPropertyName);
            }
        }

        #endregion

        #region ScaleToPageDoFitToPlacementPage

        /// <summary>
        /// The <see cref="ScaleToPageDoFitToPlacementPage" /> property's name.
        /// </summary>
        public const String ScaleToPageDoFitToPlacementPagePropertyName = "ScaleToPageDoFitToPlacementPage";

        /// <summary>
        /// Null until assigned, like the other nullable flags. It also drives the coupling between
        /// on-page placement and ToPage scaling.
        /// </summary>
        private Boolean? _scaleToPageDoFitToPlacementPage;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Boolean ScaleToPageDoFitToPlacementPage
        {
            get { return _scaleToPageDoFitToPlacementPage.GetValueOrDefault(); }

            set
            {
                if (_scaleToPageDoFitToPlacementPage == value)
                {
                    return;
                }

                _scaleToPageDoFitToPlacementPage = value;

                // The coupling applies only while placing on a page. Turning fitting on switches
                // scaling to ToPage with the placement page size. Turning it off returns to
                // ByFactor; for example a factor of 0 becomes 1.0. It also clears reducing-only,
                // which is editable only while fitting is on.
                if(IsPlaceOnPageMethod)
                {
                    if(value)
                    {
                        // The page size is assigned before the method. The preview refresh
                        // triggered by the method change then already sees the placement page
                        // size.
                        ScaleToPagePageSize = PlaceOnPagePageSize;
                        ScaleByMethod = LantavoScaleBy.ToPage;
                    }
                    else
                    {
                        ScaleByMethod = LantavoScaleBy.ByFactor;

                        if (ScaleByFactorFactor <= 0.0)
                        {
                            ScaleByFactorFactor = 1.0;
                        }

                        // IsDownscaleOnlyEnabled becomes false once fitting is off, so the flag is
                        // reset rather than left at a value the user can no longer edit.
                        ScaleDoReducingOnly = false;
                    }
                }

                // These notifications come after the coupled changes because
                // IsScaleToPageOptionsEnabled and IsDownscaleOnlyEnabled read this flag and
                // IsPlaceOnPageMethod.
                OnPropertyChanged(ScaleToPageDoFitToPlacementPagePropertyName);
                OnPropertyChanged(IsScaleToPageOptionsEnabledPropertyName);
                OnPropertyChanged(IsDownscaleOnlyEnabledPropertyName);
            }
        }

        #endregion

        #region ScaleToPageAllowRotate

        /// <summary>
        /// The <see cref="ScaleToPageAllowRotate" /> property's name.
        /// </summary>
        public const String ScaleToPageAllowRotatePropertyName = "ScaleToPageAllowRotate";

        /// <summary>
        /// Null until assigned, which fails CheckContentEqualsScaleToPageBase.
        /// </summary>
        private Boolean? _scaleToPageAllowRotate;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Boolean ScaleToPageAllowRotate
        {
            get { return _scaleToPageAllowRotate.GetValueOrDefault(); }

            set
            {
                if (_scaleToPageAllowRotate == value)
                {
                    return;
                }

                _scaleToPageAllowRotate = value;

                OnPropertyChanged(ScaleToPageAllowRotatePropertyName);
            }
        }

        #endregion

        #region ScaleToMaximum

        #region ScaleToMaximumMode

        /// <summary>
        /// The <see cref="ScaleToMaximumMode" /> property's name.
        /// </summary>
        public const String ScaleToMaximumModePropertyName = "ScaleToMaximumMode";

        /// <summary>
        /// For ToMaximum scaling, CheckScalingInput accepts any mode except None. New presets
        /// default to FitLonger.
        /// </summary>
        private LantavoMaximumScaleMode _scaleToMaximumMode;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoMaximumScaleMode ScaleToMaximumMode
        {
            get { return _scaleToMaximumMode; }

            set
            {
                if (value == _scaleToMaximumMode)
                {
                    return;
                }

                _scaleToMaximumMode = value;

                OnPropertyChanged(ScaleToMaximumModePropertyName);
            }
        }

        #endregion

        /// <summary>
        /// The <see cref="ScaleToMaximum" /> property's name.
        /// </summary>
        public const String ScaleToMaximumPropertyName = "ScaleToMaximum";

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Boolean ScaleToMaximum
        {
            // A view of ScaleByMethod without its own backing field. Setting false does nothing;
            // only true selects ToMaximum.
            get { return ScaleByMethod == LantavoScaleBy.ToMaximum; }

            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ToMaximum;
                }
            }
        }

        #endregion

        #region ScaleDoReducingOnly

        /// <summary>
        /// The <see cref="ScaleDoReducingOnly" /> property's name.
        /// </summary>
        public const String ScaleDoReducingOnlyPropertyName = "ScaleDoReducingOnly";

        /// <summary>
        /// Null until assigned. For on-page placement with fitting, CheckDataOfViewModel requires
        /// it to have a value.
        /// </summary>
        private Boolean? _scaleDoReducingOnly;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Boolean ScaleDoReducingOnly
        {
            get { return _scaleDoReducingOnly.GetValueOrDefault(); }

            set
            {
                if (_scaleDoReducingOnly == value)
                {
                    return;
                }

                _scaleDoReducingOnly = value;

                OnPropertyChanged(ScaleDoReducingOnlyPropertyName);
            }
        }

        #endregion

        #endregion

        #region Placement

        #region PlacementMode

        /// <summary>
        /// The <see cref="PlacementMode" /> property's name.
        /// </summary>
        public const String PlacementModePropertyName = "PlacementMode";

        /// <summary>
        /// None, the starting value, fails CheckPlacementInput. Each concrete mode has its own
        /// required fields there.
        /// </summary>
        private LantavoPlacementMode _placementMode;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoPlacementMode PlacementMode
        {
            get { return _placementMode; }
            set
            {
                if (_placementMode == value)
                {
                    return;
                }

                // This runs while _placementMode still holds the old mode. When leaving OnPage
                // with ToPage scaling, scaling returns to ByFactor so it no longer refers to the
                // page being left; a factor of 0 becomes 1.0.
                if ((_placementMode == LantavoPlacementMode.OnPage) && (ScaleByMethod == LantavoScaleBy.ToPage))
                {
                    ScaleByMethod = LantavoScaleBy.ByFactor;

                    if (ScaleByFactorFactor <= 0.0)
                    {
                        ScaleByFactorFactor = 1.0;
                    }
                }

                _placementMode = value;

                // Entering OnPage while the fit flag is already true reapplies the forced scaling.
                // For example, going from OnPrinter to OnPage with fitting on sets
                // ScaleToPagePageSize to PlaceOnPagePageSize and ScaleByMethod to ToPage.
                if((_placementMode == LantavoPlacementMode.OnPage) && ScaleToPageDoFitToPlacementPage)
                {
                    ScaleToPagePageSize = PlaceOnPagePageSize;
                    ScaleByMethod = LantavoScaleBy.ToPage;
                }

                // The IsPlace*Method flags are computed from PlacementMode and are raised only
                // here.
                OnPropertyChanged(PlacementModePropertyName);
                OnPropertyChanged(IsPlaceOnPrinterMethodPropertyName);
                OnPropertyChanged(IsPlaceOnPageMethodPropertyName);
                OnPropertyChanged(IsPlaceByBorderMethodPropertyName);

                // IsDoFitToPlacementPageEnabled and IsDownscaleOnlyEnabled depend on the placement
                // mode as well as on scaling.
                RaiseCommonPropertyChanged();
            }
        }

        #endregion

        #region PlaceOnPrinterAnchorRoll

        /// <summary>
        /// The <see cref="PlaceOnPrinterAnchorRoll" /> property's name.
        /// </summary>
        public const String PlaceOnPrinterAnchorRollPropertyName = "PlaceOnPrinterAnchorRoll";

        /// <summary>
        /// For OnPrinter placement, None fails CheckPlacementInput.
        /// </summary>
        private LantavoAnchorRoll _placeOnPrinterAnchorRoll;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoAnchorRoll PlaceOnPrinterAnchorRoll
        {
            get { return _placeOnPrinterAnchorRoll; }

            set
            {
                if (_placeOnPrinterAnchorRoll == value)
                {
                    return;
                }

                _placeOnPrinterAnchorRoll = value;

                OnPropertyChanged(PlaceOnPrinterAnchorRollPropertyName);
            }
        }

        #endregion

        #region PlaceOnPagePageSizes

        /// <summary>
        /// The <see cref="PlaceOnPagePageSizes" /> property's name.
        /// </summary>
        public const String PlaceOnPagePageSizesPropertyName = "PlaceOnPagePageSizes";

        /// <summary>
        /// Passes the provider's active list through unchanged. New presets take their page sizes
        /// from the first entry of this same list.
        /// </summary>
        public ReadOnlyObservableCollection<LantavoPageSizeHelper> PlaceOnPagePageSizes => _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries;

        #endregion

        #region PlaceOnPagePageSize

        /// <summary>
        /// The <see cref="PlaceOnPagePageSize" /> property's name.
        /// </summary>
        public const String PlaceOnPagePageSizePropertyName = "PlaceOnPagePageSize";

        /// <summary>
        /// Page used for OnPage placement. CheckPlacementInput requires it to be non-null, with no
        /// negative side and at least one positive side.
        /// </summary>
        private LantavoPageSize _placeOnPagePageSize;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoPageSize PlaceOnPagePageSize
        {
            get { return _placeOnPagePageSize; }

            set
            {
                if (value == _placeOnPagePageSize)
                {
                    return;
                }

                _placeOnPagePageSize = value;

                // While placing on a page with fitting on, the scaling page follows every change
                // of the placement page, so the two stay equal.
                if((PlacementMode == LantavoPlacementMode.OnPage) && ScaleToPageDoFitToPlacementPage)
                {
                    ScaleToPagePageSize = value;
                }

                OnPropertyChanged(PlaceOnPagePageSizePropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Fixed to Portrait and Landscape in the constructor. The None and Synchronous values that
        /// CheckPlacementInput rejects are not offered.
        /// </summary>
        public IEnumerable<LantavoOrientation> PlaceOnPageOrientations { get; }

        #region PlaceOnPageOrientation

        /// <summary>
        /// The <see cref="PlaceOnPageOrientation" /> property's name.
        /// </summary>
        public const String PlaceOnPageOrientationPropertyName = "PlaceOnPageOrientation";

        /// <summary>
        /// For OnPage placement, None and Synchronous fail CheckPlacementInput.
        /// </summary>
        private LantavoOrientation _placeOnPageOrientation;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoOrientation PlaceOnPageOrientation
        {
            get { return _placeOnPageOrientation; }

            set
            {
                if (_placeOnPageOrientation == value)
                {
                    return;
                }

                _placeOnPageOrientation = value;

                OnPropertyChanged(PlaceOnPageOrientationPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// The nine anchor positions set in the constructor. None, which fails validation, is not
        /// among them.
        /// </summary>
        public IEnumerable<LantavoAnchorPage> PlaceOnPageAnchorPages { get; }

        #region PlaceOnPageAnchorPage

        /// <summary>
        /// The <see cref="PlaceOnPageAnchorPage" /> property's name.
        /// </summary>
        public const String PlaceOnPageAnchorPagePropertyName = "PlaceOnPageAnchorPage";

        /// <summary>
        /// For OnPage placement, None fails CheckPlacementInput.
        /// </summary>
        private LantavoAnchorPage _placeOnPageAnchorPage;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoAnchorPage PlaceOnPageAnchorPage
        {
            get { return _placeOnPageAnchorPage; }

            set
            {
                if (_placeOnPageAnchorPage == value)
                {
                    return;
                }

                _placeOnPageAnchorPage = value;

                OnPropertyChanged(PlaceOnPageAnchorPagePropertyName);
            }
        }

        #endregion

        #region PlaceByBorderTop

        /// <summary>
        /// The <see cref="PlaceByBorderTop" /> property's name.
        /// </summary>
        public const String PlaceByBorderTopPropertyName = "PlaceByBorderTop";

        /// <summary>
        /// Border values are not range-checked. CheckPlacementInput accepts ByBorder placement with
        /// any values.
        /// </summary>
        private Double _placeByBorderTop;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double PlaceByBorderTop
        {
            get { return _placeByBorderTop; }

            set
            {
                if (_placeByBorderTop == value)
                {
                    return;
                }

                _placeByBorderTop = value;

                OnPropertyChanged(PlaceByBorderTopPropertyName);
            }
        }

        #endregion

        #region PlaceByBorderLeft

        /// <summary>
        /// The <see cref="PlaceByBorderLeft" /> property's name.
        /// </summary>
        public const String PlaceByBorderLeftPropertyName = "PlaceByBorderLeft";

        private Double _placeByBorderLeft;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double PlaceByBorderLeft
        {
            get { return _placeByBorderLeft; }

            set
            {
                if (_placeByBorderLeft == value)
                {
                    return;
                }

                _placeByBorderLeft = value;

                OnPropertyChanged(PlaceByBorderLeftPropertyName);
            }
        }

        #endregion

        #region PlaceByBorderBottom

        /// <summary>
        /// The <see cref="PlaceByBorderBottom" /> property's name.
        /// </summary>
        public const String PlaceByBorderBottomPropertyName = "PlaceByBorderBottom";

        private Double _placeByBorderBottom;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double PlaceByBorderBottom
        {
            get { return _placeByBorderBottom; }

            set
            {
                if (_placeByBorderBottom == value)
                {
                    return;
                }

                _placeByBorderBottom = value;

                OnPropertyChanged(PlaceByBorderBottomPropertyName);
            }
        }

        #endregion

        #region PlaceByBorderRight

        /// <summary>
        /// The <see cref="PlaceByBorderRight" /> property's name.
        /// </summary>
        public const String PlaceByBorderRightPropertyName = "PlaceByBorderRight";

        private Double _placeByBorderRight;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double PlaceByBorderRight
        {
            get { return _placeByBorderRight; }

            set
            {
                if (_placeByBorderRight == value)
                {
                    return;
                }

                _placeByBorderRight = value;

                OnPropertyChanged(PlaceByBorderRightPropertyName);
            }
        }

        #endregion

        #region HorizontalOffset

        /// <summary>
        /// The <see cref="HorizontalOffset" /> property's name.
        /// </summary>
        public const String HorizontalOffsetPropertyName = "HorizontalOffset";

        /// <summary>
        /// Holds the magnitude shown to the user, while the sign comes from
        /// SelectedHorizontalOffsetMode. For example, a stored -5 loads as Right with 5, and Right
        /// with 5 saves -5.
        /// </summary>
        private Double _horizontalOffset;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double HorizontalOffset
        {
            get { return _horizontalOffset; }

            set
            {
                if (_horizontalOffset == value)
                {
                    return;
                }

                _horizontalOffset = value;

                OnPropertyChanged(HorizontalOffsetPropertyName);
            }
        }

        #endregion

        #region VerticalOffset

        /// <summary>
        /// The <see cref="VerticalOffset" /> property's name.
        /// </summary>
        public const String VerticalOffsetPropertyName = "VerticalOffset";

        /// <summary>
        /// Holds the magnitude, with the sign taken from SelectedVerticalOffsetMode. For example, a
        /// stored -3 loads as Bottom with 3, and Bottom with 3 saves -3.
        /// </summary>
        private Double _verticalOffset;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Double VerticalOffset
        {
            get { return _verticalOffset; }

            set
            {
                if (_verticalOffset == value)
                {
                    return;
                }

                _verticalOffset = value;

                OnPropertyChanged(VerticalOffsetPropertyName);
            }
        }

        #endregion

        #region DoCropOnPrinterMargins

        /// <summary>
        /// The <see cref="DoCropOnPrinterMargins" /> property's name.
        /// </summary>
        public const String DoCropOnPrinterMarginsPropertyName = "DoCropOnPrinterMargins";

        /// <summary>
        /// A plain Boolean, unlike the nullable scaling flags, so it needs no assignment to pass
        /// validation. New presets default it to true.
        /// </summary>
        private Boolean _doCropOnPrinterMargins;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public Boolean DoCropOnPrinterMargins
        {
            get { return _doCropOnPrinterMargins; }

            set
            {
                if (_doCropOnPrinterMargins == value)
                {
                    return;
                }

                _doCropOnPrinterMargins = value;

                OnPropertyChanged(DoCropOnPrinterMarginsPropertyName);
            }
        }

        #endregion

        #endregion

        #region Convenience

        /// <summary>
        /// Names of the computed properties below. Those properties raise nothing themselves, so
        /// the ScaleByMethod, PlacementMode and fit setters raise them by these names.
        /// </summary>
        public const String IsScaleByWidthMethodPropertyName = "IsScaleByWidthMethod";
        public const String IsScaleByHeightMethodPropertyName = "IsScaleByHeightMethod";
        public const String IsScaleByShortEdgeMethodPropertyName = "IsScaleByShortEdgeMethod";
        public const String IsScaleByLongEdgeMethodPropertyName = "IsScaleByLongEdgeMethod";
        public const String IsScaleByFactorMethodPropertyName = "IsScaleByFactorMethod";
        public const String IsScaleToPageMethodPropertyName = "IsScaleToPageMethod";
        public const String IsScaleToMaximumMethodPropertyName = "IsScaleToMaximumMethod";
        public const String IsScaleToPageOptionsEnabledPropertyName = "IsScaleToPageOptionsEnabled";
        public const String IsDoFitToPlacementPageEnabledPropertyName = "IsDoFitToPlacementPageEnabled";
        public const String IsDownscaleOnlyEnabledPropertyName = "IsDownscaleOnlyEnabled";
        public const String IsPlaceOnPrinterMethodPropertyName = "IsPlaceOnPrinterMethod";
        public const String IsPlaceOnPageMethodPropertyName = "IsPlaceOnPageMethod";
        public const String IsPlaceByBorderMethodPropertyName = "IsPlaceByBorderMethod";
        public const String IsOffsetEnabledPropertyName = "IsOffsetEnabled";
        public const String IsDoCropOnPrinterMarginsEnabledPropertyName = "IsDoCropOnPrinterMarginsEnabled";

        /// <summary>
        /// Like the other Is*Method setters, this one only selects its method on true. Unchecking
        /// does nothing, so switching between radio-style bindings never clears ScaleByMethod.
        /// </summary>
        public Boolean IsScaleByWidthMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ByWidth; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ByWidth;
                }
            }
        }

        public Boolean IsScaleByHeightMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ByHeight; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ByHeight;
                }
            }
        }

        public Boolean IsScaleByShortEdgeMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ByShortEdge; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ByShortEdge;
                }
            }
        }

        public Boolean IsScaleByLongEdgeMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ByLongEdge; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ByLongEdge;
                }
            }
        }

        public Boolean IsScaleByFactorMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ByFactor; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ByFactor;
                }
            }
        }

        public Boolean IsScaleToPageMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ToPage; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ToPage;
                }
            }
        }

        public Boolean IsScaleToMaximumMethod
        {
            get { return ScaleByMethod == LantavoScaleBy.ToMaximum; }
            set
            {
                if (value)
                {
                    ScaleByMethod = LantavoScaleBy.ToMaximum;
                }
            }
        }

        /// <summary>
        /// The expression reduces to: ToPage is selected and fitting to the placement page is not
        /// in effect. For example, OnPage placement with fitting on gives false, because the page
        /// then comes from the placement settings.
        /// </summary>
        public Boolean IsScaleToPageOptionsEnabled => IsScaleToPageMethod && ((IsDoFitToPlacementPageEnabled && !ScaleToPageDoFitToPlacementPage) || (!IsDoFitToPlacementPageEnabled));
        public Boolean IsDoFitToPlacementPageEnabled => IsPlaceOnPageMethod;
        /// <summary>
        /// Reducing-only can be edited only while the scaling page is taken from the placement
        /// page.
        /// </summary>
        public Boolean IsDownscaleOnlyEnabled => IsPlaceOnPageMethod && ScaleToPageDoFitToPlacementPage;

        /// <summary>
        /// Raised by name only in the PlacementMode setter.
        /// </summary>
        public Boolean IsPlaceOnPrinterMethod
        {
            get { return PlacementMode == LantavoPlacementMode.OnPrinter; }
        }

        public Boolean IsPlaceOnPageMethod
        {
            get { return PlacementMode == LantavoPlacementMode.OnPage; }
        }

        public Boolean IsPlaceByBorderMethod
        {
            get { return PlacementMode == LantavoPlacementMode.ByBorder; }
        }

        /// <summary>
        /// Set to true in the constructor. No other assignment is shown.
        /// </summary>
        public Boolean IsOffsetEnabled { get; private set; }
        
        /// <summary>
        /// Set to true in the constructor. No other assignment is shown.
        /// </summary>
        public Boolean IsDoCropOnPrinterMarginsEnabled { get; private set; }

        #endregion

        #region PreviewJobPage

        /// <summary>
        /// The <see cref="PreviewJobPage" /> property's name.
        /// </summary>
        public const String PreviewJobPagePropertyName = "PreviewJobPage";

        /// <summary>
        /// Model page matching the holder's selected page. It is null when nothing is selected or
        /// the lookup failed. While it is non-null, This_PropertyChanged refreshes the preview.
        /// </summary>
        private LantavoJobPage _previewJobPage;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoJobPage PreviewJobPage
        {
            get
            {
                return _previewJobPage;
            }

            set
            {
                if (_previewJobPage != value)
                {
                    _previewJobPage = value;

                    OnPropertyChanged(PreviewJobPagePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="PreviewUnitaryJobPage" /> property's name.
        /// </summary>
        public static readonly String PreviewUnitaryJobPagePropertyName = "PreviewUnitaryJobPage";

        /// <summary>
        /// Rebuilt on every selection change. This_PropertyChanged applies the current settings to
        /// it.
        /// </summary>
        private LantavoUnitaryJobPage _previewUnitaryJobPage;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public LantavoUnitaryJobPage PreviewUnitaryJobPage
        {
            get
            {
                return _previewUnitaryJobPage;
            }

            set
            {
                if (_previewUnitaryJobPage != value)
                {
                    _previewUnitaryJobPage = value;

                    OnPropertyChanged(PreviewUnitaryJobPagePropertyName);
                }
            }
        }

        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and then cached. Its action only assigns the
        /// matching property, so all coupling and notifications in that setter still happen.
        /// </summary>
        private RelayCommand<LantavoScaleBy> _setScaleByMethodCommand;

        public RelayCommand<LantavoScaleBy> SetScaleByMethodCommand => _setScaleByMethodCommand ?? (_setScaleByMethodCommand = new RelayCommand<LantavoScaleBy>(x => ScaleByMethod = x));

        private RelayCommand<LantavoPlacementMode> _setPlacementModeCommand;

        public RelayCommand<LantavoPlacementMode> SetPlacementModeCommand => _setPlacementModeCommand ?? (_setPlacementModeCommand = new RelayCommand<LantavoPlacementMode>(x => PlacementMode = x));

        private RelayCommand<LantavoAnchorRoll> _setPlaceOnPrinterAnchorRollCommand;

        public RelayCommand<LantavoAnchorRoll> SetPlaceOnPrinterAnchorRollCommand => _setPlaceOnPrinterAnchorRollCommand ?? (_setPlaceOnPrinterAnchorRollCommand = new RelayCommand<LantavoAnchorRoll>(x => PlaceOnPrinterAnchorRoll = x));

        private RelayCommand<LantavoVerticalAlignment> _setSelectedVerticalOffsetModeCommand;

        public RelayCommand<LantavoVerticalAlignment> SetSelectedVerticalOffsetModeCommand => _setSelectedVerticalOffsetModeCommand ?? (_setSelectedVerticalOffsetModeCommand = new RelayCommand<LantavoVerticalAlignment>(x => SelectedVerticalOffsetMode = x));

        private RelayCommand<LantavoHorizontalAlignment> _setSelectedHorizontalOffsetModeCommand;

        public RelayCommand<LantavoHorizontalAlignment> SetSelectedHorizontalOffsetModeCommand => _setSelectedHorizontalOffsetModeCommand ?? (_setSelectedHorizontalOffsetModeCommand = new RelayCommand<LantavoHorizontalAlignment>(x => SelectedHorizontalOffsetMode = x));

        #endregion

        /// <summary>
        /// The controller, accounting controller, feature manager and job items controller go to
        /// the base class. Only the three dependencies used here are checked for null. The backing
        /// fields are assigned directly, so construction raises no notifications; the
        /// PropertyChanged handler is attached only after all initial values exist.
        /// </summary>
        [Inject]
        public LantavoScalingPlacementPresetAdministrationViewModel(ILantavoListEntryController<LantavoScalingPlacementPreset> controller,
                                                                ILantavoJobItemsController jobItemsController,
                                                                ILantavoPageSizeProvider pageSizeProvider,
                                                                ILantavoScaleFactorsProvider scaleFactorsProvider,
                                                                ILantavoUserAccountingController userAccountingController,
                                                                ILantavoFeatureManager featureManager,
                                                                ILantavoProviders providers) :
            base(controller, userAccountingController, featureManager, jobItemsController)
        {
            if (pageSizeProvider == null)
            {
                throw new ArgumentNullException(nameof(pageSizeProvider));
            }

            if (scaleFactorsProvider == null)
            {
                throw new ArgumentNullException(nameof(scaleFactorsProvider));
            }

            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            _pageSizeProvider = pageSizeProvider;
            _scaleFactorsProvider = scaleFactorsProvider;
            _providers = providers;

            // The starting values of None, null and 0 deliberately fail CheckDataOfViewModel until
            // CopyDataToViewModelFromItem loads a preset or the defaults.
            _previewJobPage = null;
            IsOffsetEnabled = true;
            IsDoCropOnPrinterMarginsEnabled = true;

            _selectedVerticalOffsetMode = LantavoVerticalAlignment.Top;
            _selectedHorizontalOffsetMode = LantavoHorizontalAlignment.Left;

            _scaleByMethod = LantavoScaleBy.None;
            _scaleByWidthWidth = 0;
            _scaleByHeightHeight = 0;
            _scaleByShortEdgeShortEdge = 0;
            _scaleByLongEdgeLongEdge = 0;
            _scaleByFactorFactor = 0;
            _scaleToPagePageSize = null;
            _scaleToPageAnchor = LantavoAnchorPage.None;
            _scaleToPageDoCrop = null;
            _scaleToPageDoFitToPlacementPage = null;
            _scaleToPageAllowRotate = null;
            _scaleToMaximumMode = LantavoMaximumScaleMode.None;
            _scaleDoReducingOnly = null;

            _placementMode = LantavoPlacementMode.None;
            _placeOnPrinterAnchorRoll = LantavoAnchorRoll.None;
            _placeOnPagePageSize = null;
            PlaceOnPageOrientations = new List<LantavoOrientation>() { LantavoOrientation.Portrait, LantavoOrientation.Landscape };
            _placeOnPageOrientation = LantavoOrientation.None;
            PlaceOnPageAnchorPages = new List<LantavoAnchorPage>() { LantavoAnchorPage.BottomLeft, LantavoAnchorPage.BottomMiddle, LantavoAnchorPage.BottomRight, LantavoAnchorPage.MiddleLeft, LantavoAnchorPage.MiddleMiddle, LantavoAnchorPage.MiddleRight, LantavoAnchorPage.TopLeft, LantavoAnchorPage.TopMiddle, LantavoAnchorPage.TopRight };
            _placeOnPageAnchorPage = LantavoAnchorPage.None;
            _placeByBorderTop = 0;
            _placeByBorderLeft = 0;
            _placeByBorderBottom = 0;
            _placeByBorderRight = 0;
            _horizontalOffset = 0;
            _verticalOffset = 0;
            _doCropOnPrinterMargins = false;

            // The collection has to exist before UpdateScalingPercentages fills it.
            ScalingPercentages = new ObservableCollection<String>();

            // A static event keeps this instance reachable until Cleanup unsubscribes.
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;

            UpdateScalingPercentages();

            // Attached last, so the initial field setup neither triggers a preview refresh nor
            // reaches the handler half-initialized.
            PropertyChanged += This_PropertyChanged;
            // Subscribes to the holder present at construction. Later holders are picked up when
            // JobInfoHolderPropertyName is raised.
            RegisterJobInfoHolder();
        }

        #region Presenter

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Combines the checks with AND: base, then placement, then scaling. For on-page placement
        /// with fitting on, CheckScalingInput is skipped; the anchor, the three ToPage flags and
        /// reducing-only must have values instead. The page itself is covered by the placement
        /// check, which the scaling page mirrors.
        /// </summary>
        protected override Boolean CheckDataOfViewModel()
        {
            Boolean result;

            result = base.CheckDataOfViewModel();
            result = result && CheckPlacementInput();

            if (PlacementMode == LantavoPlacementMode.OnPage)
            {
                if (ScaleToPageDoFitToPlacementPage)
                {
                    // CheckScalingInput is not needed here: the fit coupling has already set
                    // ToPage, and the page size equals the placement page that CheckPlacementInput
                    // checked.
                    result = result && CheckContentEqualsScaleToPageBase() && _scaleDoReducingOnly.HasValue;
                }
                else
                {
                    result = result && CheckScalingInput();
                }
            }
            else
            {
                result = result && CheckScalingInput();
            }

            return result;
        }

        /// <summary>
        /// Every value passes through the setters, so each assignment can trigger coupling and a
        /// preview refresh. For a null item, the factor is set to 1 before the fit flag is set to
        /// false; that way the fit-off branch finds a positive factor and keeps it.
        /// </summary>
        protected override void CopyDataToViewModelFromItem(LantavoScalingPlacementPreset item)
        {
            base.CopyDataToViewModelFromItem(item);

            if (item != null)
            {
                CopyScalingDataFromItem(item.Setting.ScalingSetting);
                CopyPlacementDataFromItem(item.Setting.PlacementSetting);
            }
            else
            {
                ScaleByMethod = LantavoScaleBy.ByFactor;

                ScaleByWidthWidth = 0;
                ScaleByHeightHeight = 0;
                ScaleByShortEdgeShortEdge = 0;
                ScaleByLongEdgeLongEdge = 0;
                ScaleByFactorFactor = 1;
                // First entry of the active page size list, or null when the list is empty. A null
                // page then fails the ToPage and OnPage checks.
                ScaleToPagePageSize = _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.ElementAtOrDefault(0);
                ScaleToPageOrientation = LantavoOrientation.Portrait;
                ScaleToPageAnchor = LantavoAnchorPage.MiddleMiddle;
                ScaleToPageDoCrop = false;
                ScaleToPageAllowRotate = false;
                // Assigned while PlacementMode still holds the previous mode. If that mode was
                // OnPage, the fit-off branch runs: it finds ByFactor with factor 1 and clears
                // reducing-only.
                ScaleToPageDoFitToPlacementPage = false;
                ScaleToMaximumMode = LantavoMaximumScaleMode.FitLonger;
                ScaleDoReducingOnly = false;

                // ScaleByMethod is already ByFactor here, so leaving a previous OnPage mode
                // triggers no revert.
                PlacementMode = LantavoPlacementMode.OnPrinter;
                PlaceOnPrinterAnchorRoll = LantavoAnchorRoll.Middle;
                PlaceOnPagePageSize = _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries.ElementAtOrDefault(0);
                PlaceOnPageOrientation = LantavoOrientation.Portrait;
                PlaceOnPageAnchorPage = LantavoAnchorPage.MiddleMiddle;
                PlaceByBorderTop = 0;
                PlaceByBorderLeft = 0;
                PlaceByBorderBottom = 0;
                PlaceByBorderRight = 0;

                SelectedHorizontalOffsetMode = LantavoHorizontalAlignment.Left;
                SelectedVerticalOffsetMode = LantavoVerticalAlignment.Top;
                HorizontalOffset = 0;
                VerticalOffset = 0;

                DoCropOnPrinterMargins = true;
            }
        }

        /// <summary>
        /// Writes into the existing item.Setting objects rather than replacing them. The preset
        /// name becomes DisplayName.
        /// </summary>
        protected override void CopyDataFromViewModelToItem(LantavoScalingPlacementPreset item)
        {
            base.CopyDataFromViewModelToItem(item);

            item.DisplayName = PresetName;

            CopyScalingDataToItem(item.Setting.ScalingSetting);
            CopyPlacementDataToItem(item.Setting.PlacementSetting);
        }

        protected override void DoUpdateCurrentSetting()
        {
        }

        /// <summary>
        /// Only the static localization handler is removed before base cleanup. That subscription
        /// would otherwise keep this instance alive.
        /// </summary>
        public override void Cleanup()
        {
            LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;

            base.Cleanup();
        }

        #endregion

        /// <summary>
        /// Checks only that the anchor is chosen and the three nullable flags were assigned at
        /// least once. Their actual true or false values are not tested.
        /// </summary>
        private Boolean CheckContentEqualsScaleToPageBase()
        {
            return (ScaleToPageAnchor != LantavoAnchorPage.None) &&
                   _scaleToPageDoCrop.HasValue &&
                   _scaleToPageAllowRotate.HasValue &&
                   _scaleToPageDoFitToPlacementPage.HasValue;
        }

        /// <summary>
        /// Scaling is copied before placement, so the fit setter here still sees the old
        /// PlacementMode. CopyPlacementDataFromItem then reapplies the on-page coupling for the
        /// loaded mode.
        /// </summary>
        private void CopyScalingDataFromItem(LantavoScalingSetting item)
        {
            ScaleByMethod = item.ScaleBy;
            ScaleByFactorFactor = item.Factor;
            ScaleByHeightHeight = item.Height;
            ScaleByWidthWidth = item.Width;
            ScaleByLongEdgeLongEdge = item.LongEdge;
            ScaleByShortEdgeShortEdge = item.ShortEdge;
            // Looks up the saved Id in the provider. A missing entry gives whatever the provider
            // returns, and the ToPage check then decides validity.
            ScaleToPagePageSize = _pageSizeProvider.PageSizeHelperProvider.FindAllListEntryById(item.PageSizeId);
            ScaleToPageOrientation = item.PageSizeOrientation;
            ScaleToPageAnchor = item.Anchor;
            ScaleToPageDoCrop = item.DoCrop;
            ScaleToPageAllowRotate = item.AllowRotate;
            ScaleToPageDoFitToPlacementPage = item.DoFitToPlacementPage;
            ScaleToMaximumMode = item.MaximumScaleMode;
            ScaleDoReducingOnly = item.DoReducingOnly;
        }

        /// <summary>
        /// Example trace when loading OnPage with fitting after an OnPrinter preset: PlacementMode
        /// first copies the old PlaceOnPagePageSize into the scaling page and sets ToPage. Then the
        /// PlaceOnPagePageSize setter copies the newly loaded page over it, so both end up equal.
        /// </summary>
        private void CopyPlacementDataFromItem(LantavoPlacementSetting item)
        {
            PlacementMode = item.PlacementMode;
            PlaceOnPrinterAnchorRoll = item.AnchorRoll;
            PlaceOnPagePageSize = _pageSizeProvider.PageSizeHelperProvider.FindAllListEntryById(item.PageSizeId);
            PlaceOnPageOrientation = item.PageSizeOrientation;
            PlaceOnPageAnchorPage = item.AnchorPage;
            PlaceByBorderTop = item.Border.Top;
            PlaceByBorderLeft = item.Border.Left;
            PlaceByBorderBottom = item.Border.Bottom;
            PlaceByBorderRight = item.Border.Right;

            // Splits the signed stored offset into a mode and a magnitude. For example, Horizontal
            // -12.5 gives Right and 12.5, while 0 gives Left and 0.
            SelectedHorizontalOffsetMode = (item.Offset.Horizontal < 0) ? LantavoHorizontalAlignment.Right : LantavoHorizontalAlignment.Left;
            SelectedVerticalOffsetMode = (item.Offset.Vertical < 0) ? LantavoVerticalAlignment.Bottom : LantavoVerticalAlignment.Top;
            HorizontalOffset = ((SelectedHorizontalOffsetMode == LantavoHorizontalAlignment.Right) ? -1 : 1) * item.Offset.Horizontal;
            VerticalOffset = ((SelectedVerticalOffsetMode == LantavoVerticalAlignment.Bottom) ? -1 : 1) * item.Offset.Vertical;

            DoCropOnPrinterMargins = item.DoCropOnPrinterMargins;
        }

        /// <summary>
        /// These three flags depend on both scaling and placement, so the ScaleByMethod and
        /// PlacementMode setters both call this.
        /// </summary>
        private void RaiseCommonPropertyChanged()
        {
            OnPropertyChanged(IsDoFitToPlacementPageEnabledPropertyName);
            OnPropertyChanged(IsScaleToPageOptionsEnabledPropertyName);
            OnPropertyChanged(IsDownscaleOnlyEnabledPropertyName);
        }

        /// <summary>
        /// Each method checks only its own value. For ToPage, a 210 by 0 page passes, while 0 by 0
        /// or any negative side fails. None and unknown methods fall to default and fail.
        /// </summary>
        private Boolean CheckScalingInput()
        {
            Boolean result;

            switch (ScaleByMethod)
            {
                case LantavoScaleBy.ByFactor:
                    result = ScaleByFactorFactor > 0;
                    break;

                case LantavoScaleBy.ByHeight:
                    result = ScaleByHeightHeight > 0;
                    break;

                case LantavoScaleBy.ByWidth:
                    result = ScaleByWidthWidth > 0;
                    break;

                case LantavoScaleBy.ByLongEdge:
                    result = ScaleByLongEdgeLongEdge > 0;
                    break;

                case LantavoScaleBy.ByShortEdge:
                    result = ScaleByShortEdgeShortEdge > 0;
                    break;

                case LantavoScaleBy.ToPage:
                    result = ScaleToPagePageSize != null && ScaleToPagePageSize.Width >= 0 && ScaleToPagePageSize.Height >= 0 && (ScaleToPagePageSize.Width > 0 || ScaleToPagePageSize.Height > 0) &&
                             ScaleToPageOrientation != LantavoOrientation.None && ScaleToPageOrientation != LantavoOrientation.Synchronous && CheckContentEqualsScaleToPageBase();
                    break;

                case LantavoScaleBy.ToMaximum:
                    result = ScaleToMaximumMode != LantavoMaximumScaleMode.None;
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads the backing field directly. ByBorder always passes. None and unknown modes fail.
        /// </summary>
        private Boolean CheckPlacementInput()
        {
            Boolean result;

            switch (_placementMode)
            {
                case LantavoPlacementMode.OnPrinter:
                    result = PlaceOnPrinterAnchorRoll != LantavoAnchorRoll.None;
                    break;

                case LantavoPlacementMode.OnPage:
                    // Uses the same page size rule as ToPage scaling: no negative side and at
                    // least one positive side. Orientation must be Portrait or Landscape, not None
                    // or Synchronous.
                    result = PlaceOnPagePageSize != null && PlaceOnPagePageSize.Width >= 0 && PlaceOnPagePageSize.Height >= 0 && (PlaceOnPagePageSize.Width > 0 || PlaceOnPagePageSize.Height > 0) && PlaceOnPageOrientation != LantavoOrientation.None &&
                            PlaceOnPageOrientation != LantavoOrientation.Synchronous && PlaceOnPageAnchorPage != LantavoAnchorPage.None;
                    break;

                case LantavoPlacementMode.ByBorder:
                    result = true;
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Writes every method's value, not just the selected one, so values survive a save. A
        /// missing page size is stored as Id 0. Unassigned nullable flags are written as false.
        /// </summary>
        private void CopyScalingDataToItem(LantavoScalingSetting item)
        {
            item.ScaleBy = ScaleByMethod;
            item.Factor = ScaleByFactorFactor;
            item.Height = ScaleByHeightHeight;
            item.Width = ScaleByWidthWidth;
            item.LongEdge = ScaleByLongEdgeLongEdge;
            item.ShortEdge = ScaleByShortEdgeShortEdge;
            // Id 0 stands for no page size here. Loading it back depends on what
            // FindAllListEntryById returns for 0.
            item.PageSizeId = ScaleToPagePageSize != null ? ScaleToPagePageSize.Id : 0;
            item.PageSizeOrientation = ScaleToPageOrientation;
            item.Anchor = ScaleToPageAnchor;
            item.DoCrop = ScaleToPageDoCrop;
            item.AllowRotate = ScaleToPageAllowRotate;
            item.DoFitToPlacementPage = ScaleToPageDoFitToPlacementPage;
            item.MaximumScaleMode = ScaleToMaximumMode;
            item.DoReducingOnly = ScaleDoReducingOnly;
        }

        /// <summary>
        /// Folds the mode back into the sign, which is the reverse of CopyPlacementDataFromItem.
        /// For example, Bottom with 3 writes Vertical -3.0, and Left with 4 writes Horizontal 4.0.
        /// </summary>
        private void CopyPlacementDataToItem(LantavoPlacementSetting item)
        {
            item.PlacementMode = PlacementMode;
            item.AnchorRoll = PlaceOnPrinterAnchorRoll;
            item.PageSizeId = PlaceOnPagePageSize != null ? PlaceOnPagePageSize.Id : 0;
            item.PageSizeOrientation = PlaceOnPageOrientation;
            item.AnchorPage = PlaceOnPageAnchorPage;
            item.Border.Top = PlaceByBorderTop;
            item.Border.Left = PlaceByBorderLeft;
            item.Border.Bottom = PlaceByBorderBottom;
            item.Border.Right = PlaceByBorderRight;
            item.Offset.Horizontal = ((SelectedHorizontalOffsetMode == LantavoHorizontalAlignment.Right) ? -1.0 : 1.0) * HorizontalOffset;
            item.Offset.Vertical = ((SelectedVerticalOffsetMode == LantavoVerticalAlignment.Bottom) ? -1.0 : 1.0) * VerticalOffset;
            item.DoCropOnPrinterMargins = DoCropOnPrinterMargins;
        }

        #region Scaling/Localization

        /// <summary>
        /// Refills the collection in place from the provider's factors using the shared helper on
        /// LantavoScalingPlacementViewModelBase.
        /// </summary>
        private void UpdateScalingPercentages()
        {
            LantavoScalingPlacementViewModelBase.ReplaceAllScalingPercentages(ScalingPercentages, _scaleFactorsProvider.ScaleFactors);
        }

        #endregion

        #region EvenHandling

        /// <summary>
        /// On a culture change, the percentages are rebuilt and the factor is re-raised so bindings
        /// read it again under the new culture. Exceptions are traced rather than thrown out of the
        /// static event.
        /// </summary>
        private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
                {
                    UpdateScalingPercentages();
                    OnPropertyChanged(ScaleByFactorFactorPropertyName);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles every notification this instance raises, including its own preview properties. A
        /// new JobInfoHolder is re-subscribed. Any other change, while a preview page exists,
        /// builds a fresh setting from the current fields and applies it to the preview.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == JobInfoHolderPropertyName)
                {
                    RegisterJobInfoHolder();
                }
                else if (PreviewJobPage != null)
                {
                    LantavoScalingPlacementSetting item = new LantavoScalingPlacementSetting();

                    CopyScalingDataToItem(item.ScalingSetting);
                    CopyPlacementDataToItem(item.PlacementSetting);

                    // The setting is rebuilt from scratch on each notification, so the preview
                    // always reflects the full current state, not just the property that changed.
                    PreviewUnitaryJobPage.ApplyScalingPlacementSetting(item, "-1");
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Unsubscribing first means a replaced holder stops calling back into this instance. A
        /// null JobInfoHolder leaves no subscription.
        /// </summary>
        private void RegisterJobInfoHolder()
        {
            if (_lastJobInfoHolder != null)
            {
                _lastJobInfoHolder.PropertyChanged -= JobInfoHolder_PropertyChanged;
            }

            if (JobInfoHolder != null)
            {
                JobInfoHolder.PropertyChanged += JobInfoHolder_PropertyChanged;
            }

            _lastJobInfoHolder = JobInfoHolder;
        }

        /// <summary>
        /// Reacts only to a change of the selected unitary page. It builds a fresh model job file
        /// structure from the selected page's job file and takes the matching page. When nothing is
        /// selected or the lookup throws, modelPage stays null. Any other exception is traced.
        /// </summary>
        private void JobInfoHolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == LantavoJobInfoHolderWithSelectedJobPage.SelectedUnitaryJobPagePropertyName)
                {
                    LantavoJobPage modelPage = null;

                    if (JobInfoHolder.SelectedUnitaryJobPage != null)
                    {
                        // A new job file structure is created for each selection, so the preview
                        // page does not share the selected page's own job file object.
                        LantavoJobFile modelJobFile = LantavoJobItemHelperStatic.CreateJobFileStructureWithInitialization(JobInfoHolder.SelectedUnitaryJobPage.ModelJobPage.JobFile, _providers);

                        try
                        {
                            // The selected unitary page carries the same PageIndex as the model
                            // page; for example a selected PageIndex of 3 matches the model page
                            // with PageIndex 3.
                            modelPage = modelJobFile.JobPages.Single(x => x.PageIndex == JobInfoHolder.SelectedUnitaryJobPage.PageIndex);
                        }
                        catch (InvalidOperationException)
                        {
                            // The count traced here uses the same PageIndex as the lookup above.
                            LantavoTracer.TraceThisCannotHappen("{0} JobPages have the selected PageIndex {1}.", modelJobFile.JobPages.Count(x => x.PageIndex == JobInfoHolder.SelectedUnitaryJobPage.PageIndex), JobInfoHolder.SelectedUnitaryJobPage.PageIndex);
                        }
                    }

                    // Assigned before the unitary page. The notification raised here refreshes the
                    // preview of the previous unitary page, if there is one.
                    PreviewJobPage = modelPage;

                    // Created even when modelPage is null. Setting it raises a notification, and
                    // This_PropertyChanged then applies the current settings to the new preview
                    // page.
                    PreviewUnitaryJobPage = new LantavoUnitaryJobPage(modelPage);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
