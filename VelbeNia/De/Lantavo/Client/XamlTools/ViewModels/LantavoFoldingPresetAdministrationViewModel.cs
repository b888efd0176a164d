/*
 * Edits a folding preset: a folding flag, a legend-position flag and a list of roll-width
 * mappings, each carrying a folding program, fallback rotations, alignment, legend corner and edge
 * ranges. The option lists that mappings draw from, AvailableMediaSizes and
 * AvailableFoldingPrograms, are built from the target controller's current host printer. They are
 * rebuilt when the host printer is swapped, when its media-size or folding-program collections
 * change, or when a feeder's loaded media size changes its Id. Loading wraps each model mapping in
 * a helper and saving turns the helpers back into new model mappings, while newly added helpers
 * get the shared option lists and defaults from the collection-changed handler. Cleanup must run
 * to detach the controller and printer events subscribed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoFoldingPresetAdministrationViewModel : LantavoGenericPresetAdministrationViewModel<LantavoFoldingPreset>
    {
        private readonly ILantavoTargetController _targetController;

        #region ctors

        [Inject]
        public LantavoFoldingPresetAdministrationViewModel(
            ILantavoListEntryController<LantavoFoldingPreset> controller,
            ILantavoTargetController targetController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager)
            : base(controller, userAccountingController, featureManager)
        {
            // The handler is attached before any mapping exists, so every helper added or replaced
            // later, whether by loading or from the view, passes through the default-filling logic
            // in RollWidthMappings_CollectionChanged.
            RollWidthMappings = new ObservableCollection<LantavoRollWidthMappingHelper>();
            RollWidthMappings.CollectionChanged += RollWidthMappings_CollectionChanged;
            AvailableMediaSizes = new ObservableCollection<LantavoRollSizeInfoHelper>();
            AvailableFoldingPrograms = new ObservableCollection<LantavoFoldingProgram>();

            // Keeps UseLegendPositionEnabled in step with DoFolding. Both backing fields start
            // false, so the enabled flag stays false until DoFolding first becomes true.
            PropertyChanged += This_PropertyChanged;

            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _targetController.PropertyChanged += TargetController_PropertyChanged;

            // Must run before the two Update calls, which read _hostPrinter. A null host printer
            // leaves both option lists empty.
            RegisterHostPrinter(_targetController.HostPrinter);

            UpdateAvailableRollWidths();
            UpdateAvailableFoldingPrograms();

            // Fixed choices for each mapping's fallback rotations. The defaults given to new
            // mappings (Rot90ccw for landscape, Rot0 for portrait) are members of this list, as
            // SouthEast and NorthEast are of the two lists below.
            FallbackRotations = new List<LantavoRotation>
                                    {
                                        LantavoRotation.Rot0,
                                        LantavoRotation.Rot90cw,
                                        LantavoRotation.Rot180,
                                        LantavoRotation.Rot90ccw,
                                        LantavoRotation.NoRotation,
                                    };

            Alignments = new List<LantavoAnchorRoll>
                             {
                                 LantavoAnchorRoll.Center,
                                 LantavoAnchorRoll.SouthEast,
                                 LantavoAnchorRoll.NorthEast,
                             };

            LegendLocations = new List<LantavoCorner>
                                  {
                                      LantavoCorner.SouthWest,
                                      LantavoCorner.SouthEast,
                                      LantavoCorner.NorthWest,
                                      LantavoCorner.NorthEast,
                                  };
        }
        #endregion

        #region ILantavoInitializable

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Cleanup()
        {
            // Handlers are removed in roughly reverse order of the constructor. The Clear runs
            // while the collection handler is still attached, and that handler ignores the Reset
            // action that Clear raises.
            PropertyChanged -= This_PropertyChanged;
            RollWidthMappings.Clear();
            RollWidthMappings.CollectionChanged -= RollWidthMappings_CollectionChanged;
            // Passing null detaches from the previous printer's media-size, folding-program and
            // feeder events without attaching to anything new.
            RegisterHostPrinter(null);
            _targetController.PropertyChanged -= TargetController_PropertyChanged;

            base.Cleanup();
        }

        #endregion

        #region properties

        public bool DoFolding
        {
            get => _doFolding;
            set
            {
                if (_doFolding == value)
                {
                    return;
                }
                _doFolding = value;
                OnPropertyChanged(nameof(DoFolding));
            }
        }

        public bool UseLegendPosition
        {
            get => _useLegendPosition;
            set
            {
                if (_useLegendPosition == value)
                {
                    return;
                }
                _useLegendPosition = value;
                OnPropertyChanged(nameof(UseLegendPosition));
            }
        }

        public bool UseLegendPositionEnabled
        {
            get => _useLegendPositionEnabled;
            // Only assigned from This_PropertyChanged, so it mirrors DoFolding rather than being
            // edited directly.
            private set
            {
                if (_useLegendPositionEnabled == value)
                {
                    return;
                }
                _useLegendPositionEnabled = value;
                OnPropertyChanged(nameof(UseLegendPositionEnabled));
            }
        }

        /// <summary>
        /// Editable helpers, converted from and back to the model's RollWidthMappings on load and
        /// save.
        /// </summary>
        public ObservableCollection<LantavoRollWidthMappingHelper> RollWidthMappings { get; }

        public IEnumerable<LantavoRotation> FallbackRotations { get; }

        public IEnumerable<LantavoAnchorRoll> Alignments { get; }

        public IEnumerable<LantavoCorner> LegendLocations { get; }

        /// <summary>
        /// Shared by every mapping helper, so these instances live as long as the view model and
        /// only their contents are refreshed.
        /// </summary>
        public ObservableCollection<LantavoRollSizeInfoHelper> AvailableMediaSizes { get; }

        public ObservableCollection<LantavoFoldingProgram> AvailableFoldingPrograms { get; }
        #endregion

        #region methods
        /// <summary>
        /// When folding is on, a preset also needs at least one mapping. For example, DoFolding
        /// true with zero mappings fails even with a valid name, while DoFolding false with zero
        /// mappings passes.
        /// </summary>
        protected override bool CheckDataOfViewModel()
        {
            var result = base.CheckDataOfViewModel();
            if (DoFolding)
            {
                result = result && RollWidthMappings.Any();
            }

            return result;
        }

        protected override void CopyDataToViewModelFromItem(LantavoFoldingPreset item)
        {
            base.CopyDataToViewModelFromItem(item);
            if (item != null)
            {
                DoFolding = item.DoFolding;
                UseLegendPosition = item.UseLegendPosition;

                // Clearing first drops the mappings of any previously loaded preset. Each model
                // mapping is wrapped in a helper that receives the same shared option collections
                // that new mappings get.
                RollWidthMappings.Clear();
                foreach (var modelMapping in item.RollWidthMappings)
                {
                    var vmMapping = new LantavoRollWidthMappingHelper(
                        modelMapping,
                        AvailableMediaSizes,
                        AvailableFoldingPrograms);

                    RollWidthMappings.Add(vmMapping);
                }
            }
            else
            {
                // A null item means a new preset, which starts with folding and legend positioning
                // on and with no mappings.
                DoFolding = true;
                UseLegendPosition = true;

                RollWidthMappings.Clear();
            }
        }

        protected override void CopyDataFromViewModelToItem(LantavoFoldingPreset item)
        {
            base.CopyDataFromViewModelToItem(item);

            item.DisplayName = PresetName;
            item.DoFolding = DoFolding;
            item.UseLegendPosition = UseLegendPosition;

            // The model list is rebuilt from scratch, so mappings removed in the view disappear
            // and the saved order matches RollWidthMappings.
            item.RollWidthMappings.Clear();
            foreach (var viewModelMapping in RollWidthMappings)
            {
                var modelMapping = new LantavoRollWidthMapping(viewModelMapping);
                item.RollWidthMappings.Add(modelMapping);
            }
        }

        public void MoveRollWidthMappings(IEnumerable<LantavoRollWidthMappingHelper> items, int targetIndex)
        {
            // Returns without moving when items is null, empty, or holds only nulls.
            if (items == null || !items.Any(x => x != null))
            {
                return;
            }
            RollWidthMappings.Move(items, targetIndex);
        }

        #endregion

        #region event handler
        /// <summary>
        /// Only a HostPrinter change matters. The printer is re-registered first so the two
        /// rebuilds read the new one. Exceptions are traced and not rethrown, so a failure never
        /// reaches the controller raising the event.
        /// </summary>
        private void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName != nameof(ILantavoTargetProvider.HostPrinter))
                {
                    return;
                }

                RegisterHostPrinter(_targetController.HostPrinter);
                UpdateAvailableRollWidths();
                UpdateAvailableFoldingPrograms();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HostPrinterMediaSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateAvailableRollWidths();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HostPrinterFoldingPrograms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateAvailableFoldingPrograms();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only an Id change matters, because UpdateAvailableRollWidths matches loaded feeder media
        /// to printer media sizes by Id.
        /// </summary>
        private void MediaSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName != nameof(LantavoMediaSize.Id))
                {
                    return;
                }
                UpdateAvailableRollWidths();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName != nameof(DoFolding))
                {
                    return;
                }

                UseLegendPositionEnabled = DoFolding;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only Add and Replace are handled; Remove, Move and Reset need no work here. A helper
        /// whose AvailableMediaSizes is null counts as new: it is wired to the shared option lists
        /// and given defaults. Helpers that already have option lists are left as they are.
        /// </summary>
        private void RollWidthMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems)
                            {
                                if (item is LantavoRollWidthMappingHelper vmMapping && vmMapping.AvailableMediaSizes == null)
                                {
                                    vmMapping.AvailableMediaSizes = AvailableMediaSizes;
                                    vmMapping.AvailableFoldingPrograms = AvailableFoldingPrograms;
                                    vmMapping.Alignment = LantavoAnchorRoll.SouthEast;
                                    vmMapping.FallbackRotationLandscape = LantavoRotation.Rot90ccw;
                                    vmMapping.FallbackRotationPortrait = LantavoRotation.Rot0;
                                    vmMapping.LegendLocation = LantavoCorner.NorthEast;
                                    // Null when the host printer currently offers no folding
                                    // programs.
                                    vmMapping.FoldingProgram = AvailableFoldingPrograms.FirstOrDefault();
                                    vmMapping.ShortEdgeRange = 0;
                                    vmMapping.LongEdgeRange = 0;
                                    vmMapping.SnapToLength = 0;
                                    vmMapping.DelayForNextPage = 0;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion

        #region helpers
        /// <summary>
        /// Moves event subscriptions from the previous host printer to the new one. Passing the
        /// same reference does nothing, so repeated calls never subscribe twice. A null folder
        /// means no program events are watched. Feeders are enumerated at call time, so only the
        /// feeders present then are watched for media-size changes.
        /// </summary>
        private void RegisterHostPrinter(LantavoInstalledPrinter newHostPrinter)
        {
            if (_hostPrinter != newHostPrinter)
            {
                //unregister from old host printer
                if (_hostPrinter != null)
                {
                    _hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged -=
                        HostPrinterMediaSizes_CollectionChanged;

                    var folder = _hostPrinter.PrinterStateInfo.Folder;
                    if (folder != null)
                    {
                        folder.Info.Programs.CollectionChanged -= HostPrinterFoldingPrograms_CollectionChanged;
                    }

                    foreach(var feeder in _hostPrinter.PrinterStateInfo.Feeders)
                    {
                        feeder.LoadedMedia.MediaSize.PropertyChanged -= MediaSize_PropertyChanged;
                    }
                }

                // Assigned between the two blocks so that the old printer is still reachable for
                // unsubscribing.
                _hostPrinter = newHostPrinter;

                //register at new host printer
                if (_hostPrinter != null)
                {
                    _hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged +=
                        HostPrinterMediaSizes_CollectionChanged;

                    var folder = _hostPrinter.PrinterStateInfo.Folder;
                    if (folder != null)
                    {
                        folder.Info.Programs.CollectionChanged += HostPrinterFoldingPrograms_CollectionChanged;
                    }

                    foreach (var feeder in _hostPrinter.PrinterStateInfo.Feeders)
                    {
                        feeder.LoadedMedia.MediaSize.PropertyChanged += MediaSize_PropertyChanged;
                    }
                }
            }
        }

        private void UpdateAvailableRollWidths()
        {
            // the current expectation is that folding capable machines have a folding unit which has rolls widths
            // as folding mappings are defined for printers the available rolls / sizes are also based upon the
            // printers model representations
            // all cut types of mapped media sizes are currently supported

            var mediaSizes = new System.Collections.Generic.List<LantavoRollSizeInfoHelper>();
            if (_hostPrinter != null)
            {
                // Only media sizes whose cut type is Roll are offered; every other cut type is
                // skipped.
                foreach (var modelMediaSize in _hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.Where(
                        x => x.CutType == LantavoMediaCutType.Roll))
                {
                    // note: used feeder gets selected later (after feeder from mapping is present)
                    var usedByLoadedMedia = _hostPrinter.PrinterStateInfo.Feeders.Any(
                        x => x.Installed.Installed &&
                            x.LoadedMedia.MediaSize.Id == modelMediaSize.Id);

                    // usedByLoadedMedia is true when any installed feeder holds media with this
                    // size's Id. For example, with sizes 10 and 20 and one installed feeder loaded
                    // with size 20, only size 20 is flagged. Every entry is tagged with the
                    // Folding feeder type.
                    var vm = new LantavoRollSizeInfoHelper(
                        LantavoFeederType.Folding,
                        modelMediaSize.Id,
                        usedByLoadedMedia,
                        modelMediaSize.X,
                        modelMediaSize.Y,
                        modelMediaSize.DisplayName);

                    mediaSizes.Add(vm);
                }
            }

            // Merges into the existing collection instead of replacing it, so the instance the
            // helpers hold stays valid, and matching entries are updated through CopyContentFrom.
            AvailableMediaSizes.UpdateSortedFrom(mediaSizes, (x, y) => x.CopyContentFrom(y));
        }

        private void UpdateAvailableFoldingPrograms()
        {
            // Cleared and refilled rather than merged. With no host printer or no folder, the list
            // ends up empty.
            AvailableFoldingPrograms.Clear();

            if (_hostPrinter != null)
            {
                var folder = _hostPrinter.PrinterStateInfo.Folder;
                if (folder != null)
                {
                    foreach (var program in folder.Info.Programs)
                    {
                        AvailableFoldingPrograms.Add(program);
                    }
                }
            }
        }
        #endregion

        #region fields

        /// <summary>
        /// The printer whose events are currently subscribed. It is only changed through
        /// RegisterHostPrinter.
        /// </summary>
        private LantavoInstalledPrinter _hostPrinter;
        private bool _doFolding;
        private bool _useLegendPosition;
        private bool _useLegendPositionEnabled;
        #endregion
    }
}
