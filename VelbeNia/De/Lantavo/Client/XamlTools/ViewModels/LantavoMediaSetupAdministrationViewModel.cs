/*
 * Administers media presets on top of the generic preset administration base: it mirrors the
 * selected preset into editor fields (template, identifier, tag type) and lists that preset's
 * print modes, each labelled with its tag captions and the active print quality presets that use
 * those tags. Profiling work items arrive through CreateProfileWorkItems and stay in a private
 * list until ApplyChangesCommand uploads one ICC profile per distinct checked profile file. Each
 * upload's print mode identifiers are parked in a concurrent dictionary under a new Guid, and the
 * file-transfer-ended handler removes them by that Guid and assigns them to the upload. Initialize
 * subscribes to controller, provider and own property events and computes the first UI state.
 * Cleanup removes the same handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart(new[] { "CreateMedia" })]
    public class LantavoMediaSetupAdministrationViewModel : LantavoGenericPresetAdministrationViewModel<LantavoMediaPreset>
    {
        // Joins tag captions, print quality names and state info parts; each builder appends it
        // after every part and then strips the trailing copy by its length.
        private const string SEPARATOR = ", ";

        private readonly ILantavoTargetProvider _targetProvider;
        private readonly ILantavoFileTransferController _fileTransferController;
        private readonly ILantavoMediaTagController _mediaTagController;
        private readonly ILantavoPrintQualityPresetProvider _printQualityPresetProvider;
        private readonly ILantavoMediaPresetController _mediaPresetController;
        private readonly ILantavoMediaInfoController _mediaInfoController;
        // Maps the Guid of each started ICC upload to the print mode identifiers it belongs to.
        // Entries are added inside a Task.Run body and removed by the transfer-ended handler, so
        // the dictionary is used from more than one thread.
        private readonly ConcurrentDictionary<Guid, IEnumerable<LantavoMediaPrintModeIdentifier>> _iccTransfers = new ConcurrentDictionary<Guid, IEnumerable<LantavoMediaPrintModeIdentifier>>();
        private string _applyProfLibActionStateInfo;
        private bool _isStartWizardPossible;
        private bool _isWorkItemsVisible;
        // Reentrancy flag for ApplyChangesActionAsync: 0 when idle, 1 while an apply runs. It is
        // swapped with Interlocked.Exchange and also read by ApplyChangesPossible.
        private int _applyChangesAction;
        // Pending profiling work items, kept apart from the displayed PrintModeContainers.
        // CreateProfileWorkItems adds to it, while cancel and Cleanup clear it and a successful
        // apply removes the items it processed.
        private readonly List<LantavoProfilingWizardPrintModeContainer> _printModeContainersForCalibration = new List<LantavoProfilingWizardPrintModeContainer>();

        /// <summary>
        /// Helper property to update the state info output.
        /// </summary>
        private string ApplyProfLibActionStateInfo
        {
            get
            {
                return _applyProfLibActionStateInfo;
            }
            set
            {
                if (_applyProfLibActionStateInfo != value)
                {
                    _applyProfLibActionStateInfo = value;
                    // Raises StateInfo rather than this private property's own name, because
                    // StateInfo has no field and is rebuilt from this value on every read.
                    OnPropertyChanged(nameof(StateInfo));
                }
            }
        }

        /// <summary>
        /// Gets whether we can start the profiling wizard-
        /// </summary>
        public bool IsStartWizardPossible
        {
            get
            {
                return _isStartWizardPossible;
            }
            set
            {
                if (_isStartWizardPossible != value)
                {
                    _isStartWizardPossible = value;
                    OnPropertyChanged(nameof(IsStartWizardPossible));
                }
            }
        }

        /// <summary>
        /// Gets whether there are any work items which can be processed.
        /// </summary>
        public bool IsWorkItemsVisible
        {
            get
            {
                return _isWorkItemsVisible;
            }
            private set
            {
                if (_isWorkItemsVisible != value)
                {
                    _isWorkItemsVisible = value;
                    OnPropertyChanged(nameof(IsWorkItemsVisible));
                }
            }
        }

        // Local copy of the controller's media templates. UpdateMediaInfoTemplates rebuilds it
        // whenever the controller collection changes.
        public ObservableCollection<LantavoMediaInfoSubset> MediaTemplates { get; } = new ObservableCollection<LantavoMediaInfoSubset>();

        // Print modes of the first selected preset, rebuilt from scratch by UpdatePrintModes.
        public ObservableCollection<LantavoProfilingWizardPrintModeContainer> PrintModeContainers { get; } = new ObservableCollection<LantavoProfilingWizardPrintModeContainer>();

        private LantavoMediaInfoSubset _mediaTemplate;

        public LantavoMediaInfoSubset MediaTemplate
        {
            get
            {
                return _mediaTemplate;
            }
            set
            {
                // Compares references, so assigning a different but equal template instance still
                // raises the change.
                if (!ReferenceEquals(_mediaTemplate, value))
                {
                    _mediaTemplate = value;
                    OnPropertyChanged(nameof(MediaTemplate));
                }
            }
        }

        private LantavoMediaIdentifier _mediaIdentifier;

        public LantavoMediaIdentifier MediaIdentifier
        {
            get
            {
                return _mediaIdentifier;
            }
            set
            {
                if (!ReferenceEquals(_mediaIdentifier, value))
                {
                    _mediaIdentifier = value;
                    OnPropertyChanged(nameof(MediaIdentifier));
                }
            }
        }

        private bool _mediaTemplatesEnabled;

        public bool MediaTemplatesEnabled
        {
            get
            {
                return _mediaTemplatesEnabled;
            }
            set
            {
                if (_mediaTemplatesEnabled != value)
                {
                    // Set by UpdateMediaInfoTemplatesEnabled from the editability, the unsaved
                    // state and the tag type.
                    _mediaTemplatesEnabled = value;
                    OnPropertyChanged(nameof(MediaTemplatesEnabled));
                }
            }
        }

        private bool _mediaNeedsToBeSaved;

        public bool MediaNeedsToBeSaved
        {
            get
            {
                return _mediaNeedsToBeSaved;
            }
            set
            {
                if (_mediaNeedsToBeSaved != value)
                {
                    // True only while the editor shows an item with a negative id; see
                    // UpdateMediaInfoTemplatesEnabled.
                    _mediaNeedsToBeSaved = value;
                    OnPropertyChanged(nameof(MediaNeedsToBeSaved));
                }
            }
        }

        private LantavoTagType _mediaTagType;

        public LantavoTagType MediaTagType
        {
            get
            {
                return _mediaTagType;
            }
            set
            {
                if (_mediaTagType != value)
                {
                    _mediaTagType = value;
                    OnPropertyChanged(nameof(MediaTagType));
                }
            }
        }

        public string StateInfo
        {
            get
            {
                // Starts from null, so with no non-blank part StateInfo stays null. For example
                // "Applying" becomes "Applying, " after the concat and "Applying" again after the
                // finalize.
                string stateInfo = null;

                stateInfo = InfoStringConcat(stateInfo, ApplyProfLibActionStateInfo);

                stateInfo = InfoStringFinalize(stateInfo);

                return stateInfo;
            }
        }

        public const String SelectedPrintModePropertyName = "SelectedPrintMode";
        private LantavoProfilingWizardPrintModeContainer _selectedPrintMode;

        public LantavoProfilingWizardPrintModeContainer SelectedPrintMode
        {
            get
            {
                return _selectedPrintMode;
            }
            set
            {
                if (!ReferenceEquals(value, _selectedPrintMode))
                {
                    _selectedPrintMode = value;
                    // Raised through the public constant so that outside code can match on the
                    // same name.
                    OnPropertyChanged(SelectedPrintModePropertyName);
                }
            }
        }

        #region Profiling 

        #region ApplyChangesCommand

        private RelayCommand _applyChangesCommand;

        /// <summary>
        /// Gets the ApplyChangesCommand.
        /// </summary>
        public RelayCommand ApplyChangesCommand
        {
            get
            {
                // Created lazily with no can-execute delegate; enablement is published separately
                // through ApplyChangesCommandEnabled. RelayCommand takes a synchronous action, so
                // the returned task is handed to WaitNot with a label rather than awaited.
                return _applyChangesCommand ?? (
                    _applyChangesCommand = new RelayCommand(
                        () => ApplyChangesActionAsync().WaitNot("ApplyChangesCommand")));
            }
        }

        #endregion

        #region ApplyChangesCommandEnabled

        /// <summary>
        /// Used to notify associate views that they need to update bindings that are associated with this command.
        /// </summary>
        public static readonly string ApplyChangesCommandEnabledPropertyName = "ApplyChangesCommandEnabled";

        private bool _applyChangesCommandEnabled;

        /// <summary>
        /// Gets the ApplyChangesCommandEnabled property.
        /// </summary>
        public bool ApplyChangesCommandEnabled
        {
            get { return _applyChangesCommandEnabled; }
            private set
            {
                if (_applyChangesCommandEnabled != value)
                {
                    _applyChangesCommandEnabled = value;
                    // Raised through the public static name so bindings keyed on it refresh.
                    OnPropertyChanged(ApplyChangesCommandEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// Calculates whether the commands can be executed.
        /// </summary>
        protected void CalculateApplyChangesCommandEnabled()
        {
            // Recomputed on demand only, from UpdateUi; nothing here reacts to checkbox changes on
            // the work items by itself.
            ApplyChangesCommandEnabled = ApplyChangesPossible();
        }

        #endregion

        #region CancelOperationCommand

        private RelayCommand _cancelOperationCommand;

        /// <summary>
        /// Gets the CancelOperationCommand.
        /// </summary>
        public RelayCommand CancelOperationCommand
        {
            get
            {
                // The can-execute delegate returns true, so cancelling is never disabled.
                return _cancelOperationCommand ?? (
                    _cancelOperationCommand = new RelayCommand(
                        CancelOperationAction,
                        () => true));
            }
        }

        //Called when the command is invoked.
        private void CancelOperationAction()
        {
            try
            {
                // Drops the pending work items only; uploads already started and their entries in
                // _iccTransfers are left as they are.
                _printModeContainersForCalibration.Clear();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        #endregion

        #region ResetPrintModeToDefaultCommand

        private RelayCommand<LantavoProfilingWizardPrintModeContainer> _resetPrintModeToDefaultCommand;

        /// <summary>
        /// Gets the ResetPrintModeToDefaultCommand.
        /// </summary>
        public RelayCommand<LantavoProfilingWizardPrintModeContainer> ResetPrintModeToDefaultCommand
        {
            get
            {
                // Disabled for null and for containers that already report IsDefault.
                return _resetPrintModeToDefaultCommand ?? (
                    _resetPrintModeToDefaultCommand = new RelayCommand<LantavoProfilingWizardPrintModeContainer>(
                        ResetPrintModeToDefault,
                        x => x != null && !x.IsDefault));
            }
        }

        //Called when the command is invoked.
        private void ResetPrintModeToDefault(LantavoProfilingWizardPrintModeContainer printMode)
        {
            try
            {
                // When no default version is found, nothing is saved and the command does nothing.
                var defaultPrintModeVersion = printMode.PrintMode.DefaultPrintModeVersion();

                if (defaultPrintModeVersion != null)
                {
                    //Save new selected active version                        
                    _mediaInfoController.SavePrintModeVersion(printMode.MediaPrintModeId, defaultPrintModeVersion);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        #endregion
        #endregion

        [Inject]
        public LantavoMediaSetupAdministrationViewModel(ILantavoTargetProvider targetProvider, ILantavoFileTransferController fileTransferController, ILantavoMediaTagController mediaTagController, ILantavoPrintQualityPresetProvider printQualityPresetProvider, ILantavoMediaPresetController controller, ILantavoUserAccountingController userAccountingController, ILantavoMediaInfoController mediaInfoController, ILantavoFeatureManager featureManager)
            : base(controller, userAccountingController, featureManager)
        {
            // The same controller instance goes to the base class and is kept here for the
            // template and list-update events.
            _mediaPresetController = controller ?? throw new ArgumentNullException(nameof(controller));
            _targetProvider = targetProvider ?? throw new ArgumentNullException(nameof(targetProvider));
            _fileTransferController = fileTransferController ?? throw new ArgumentNullException(nameof(fileTransferController));
            _mediaTagController = mediaTagController ?? throw new ArgumentNullException(nameof(mediaTagController));
            _printQualityPresetProvider = printQualityPresetProvider ?? throw new ArgumentNullException(nameof(printQualityPresetProvider));
            _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));
            PresetsFilteredByUser = false;
        }

        public override void Cleanup()
        {
            // Removes each handler that Initialize adds, then lets the base class clean up last.
            _printModeContainersForCalibration.Clear();

            _mediaPresetController.ListEntriesUpdated -= MediaPresetController_ListEntriesUpdated;
            _fileTransferController.FileUploadSenderEvents.FileTransferEnded -= FileUploadSenderEvents_FileTransferEnded;
            ((INotifyCollectionChanged)_printQualityPresetProvider.ActiveListEntries).CollectionChanged -= PrintQualityPresetProvider_ActiveListEntries_CollectionChanged;
            PropertyChanged -= This_PropertyChanged;
            ((INotifyCollectionChanged)_mediaPresetController.MediaTemplates).CollectionChanged -= MediaInfoAndTemplates_CollectionChanged;
            base.Cleanup();
        }

        public override void Initialize()
        {
            // The base class initializes first. The handlers are then attached before the initial
            // state is computed, so changes raised after that point are not missed.
            base.Initialize();

            _mediaPresetController.ListEntriesUpdated += MediaPresetController_ListEntriesUpdated;
            PropertyChanged += This_PropertyChanged;
            ((INotifyCollectionChanged)_mediaPresetController.MediaTemplates).CollectionChanged += MediaInfoAndTemplates_CollectionChanged;
            _fileTransferController.FileUploadSenderEvents.FileTransferEnded += FileUploadSenderEvents_FileTransferEnded;
            ((INotifyCollectionChanged)_printQualityPresetProvider.ActiveListEntries).CollectionChanged += PrintQualityPresetProvider_ActiveListEntries_CollectionChanged;

            // Computes the templates, the wizard availability and the work item visibility once,
            // without waiting for the first event.
            UpdateMediaInfoTemplates();
            UpdateIsStartWizardPossible();
            UpdateIsWorkItemsVisible();
        }

        protected override void UpdateAllowDragDrop()
        {
            // Drag and Drop files to the "Media Setup" section
            // is now possible for generic media templates. 
            // Because of the user friendliness of Drag and Drop 
            // we also allow it for each particular selected item. 
            AllowDragDrop = true;
        }

        protected override bool CheckDataOfViewModel()
        {
            // A preset is valid only with a template selected. The call below also refreshes
            // template enablement as a side effect of every check.
            var result = base.CheckDataOfViewModel() && MediaTemplate != null;

            UpdateMediaInfoTemplatesEnabled();

            return result;
        }

        protected override void CopyDataToViewModelFromItem(LantavoMediaPreset item)
        {
            base.CopyDataToViewModelFromItem(item);

            if (item != null)
            {
                // Matches on both media type and subtype with ordinal comparison. With no match
                // the template becomes null, which makes CheckDataOfViewModel fail.
                MediaTemplate = MediaTemplates.FirstOrDefault(x => x.MediaType.MediaTypeParameter.Equals(item.MediaTypeParameter, StringComparison.Ordinal) && x.MediaType.MediaSubTypeParameter.Equals(item.MediaSubTypeParameter, StringComparison.Ordinal));
                MediaIdentifier = item.MediaInfoSubset.Identifier;
                MediaTagType = item.TagType;
            }
            else
            {
                MediaTemplate = null;
                MediaIdentifier = null;
                MediaTagType = LantavoTagType.Undefined;
            }

            // Runs for both branches. The print mode list is built from SelectedItems, not from
            // the item passed in.
            UpdatePrintModes();
        }

        protected override void CopyDataFromViewModelToItem(LantavoMediaPreset item)
        {
            base.CopyDataFromViewModelToItem(item);

            // Without a template and media type, the item keeps its existing type and subtype
            // values.
            if (MediaTemplate?.MediaType != null)
            {
                item.MediaTypeParameter = MediaTemplate.MediaType.MediaTypeParameter;
                item.MediaSubTypeParameter = MediaTemplate.MediaType.MediaSubTypeParameter;
            }

            if (MediaIdentifier != null)
            {
                // Copies into the item's existing identifier object instead of replacing its
                // reference.
                item.MediaInfoSubset.Identifier.CopyContentFrom(MediaIdentifier);
            }
        }

        protected override void InitializeNewItem(LantavoMediaPreset item)
        {
            base.InitializeNewItem(item);

            if (item != null)
            {
                //By Default the "Generic Media Type" will be taken
                item.MediaTypeParameter = MediaTemplates.FirstOrDefault()?.MediaType.MediaTypeParameter ?? item.MediaTypeParameter;
                // When MediaTemplates is empty, both values fall back to what the item already
                // holds.
                item.MediaSubTypeParameter = MediaTemplates.FirstOrDefault()?.MediaType.MediaSubTypeParameter ?? item.MediaSubTypeParameter;
            }
        }

        protected override Task<IEnumerable<(string Value, int Id, bool IsActive)>> SaveEditorItemAsync(bool isActive)
        {
            // Listeners are notified before the base save starts.
            OnItemSavePending();
            return base.SaveEditorItemAsync(isActive);
        }

        /// <summary>
        /// Inform this this view model that the profile work items have been created.
        /// </summary>
        /// <param name="profileContainers">Information about the tasks</param>
        public void CreateProfileWorkItems(IEnumerable<LantavoProfilingWizardPrintModeContainer> profileContainers)
        {
            // Null is rejected. Items are appended with no duplicate check, so passing the same
            // container twice lists it twice.
            if (profileContainers == null)
            {
                throw new ArgumentNullException(nameof(profileContainers));
            }

            foreach (LantavoProfilingWizardPrintModeContainer printModeContainer in profileContainers)
            {
                _printModeContainersForCalibration.Add(printModeContainer);
            }
        }

        private void MediaInfoAndTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The refresh is posted through the dispatcher helper, so this handler returns
                // before the templates are rebuilt; the catch covers the posting call.
                LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateMediaInfoTemplates);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        private void MediaPresetController_ListEntriesUpdated(object sender, EventArgs e)
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // Selectable items are refreshed first because UpdatePrintModes reads
                    // SelectedItems.
                    UpdateSelectableItems();
                    UpdatePrintModes();
                });
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Editability affects only template enablement, while template and selection
                    // changes re-evaluate whether the wizard can start.
                    case IsEditorItemEditablePropertyName:
                        UpdateMediaInfoTemplatesEnabled();
                        break;
                    case nameof(MediaTemplate):
                        UpdateIsStartWizardPossible();
                        break;
                    case SelectedItemsPropertyName:
                        UpdateIsStartWizardPossible();
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        private void FileUploadSenderEvents_FileTransferEnded(object sender, LantavoFileTransferEndedEventArgs e)
        {
            try
            {
                // Transfers without a CustomId, or with a Guid this view model did not register,
                // are ignored. TryRemove lets each Guid be assigned at most once.
                if (e.CustomId != null)
                {
                    if (_iccTransfers.TryRemove(e.CustomId.Value, out IEnumerable<LantavoMediaPrintModeIdentifier> printModeIdentifiers))
                    {
                        _mediaInfoController.AssignIccUpload(e.CustomId.Value, printModeIdentifiers);
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        private void PrintQualityPresetProvider_ActiveListEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only the UsedBy texts of the existing containers are refreshed; the containers
                // themselves are kept.
                UpdateUsedByOfPrintModeContainers();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                return;
            }

            return;
        }

        private void UpdatePrintModes()
        {
            // The selection is remembered by id because the containers are recreated below.
            // Afterwards it is matched again by media id and print mode id.
            var lastSelected = SelectedPrintMode?.MediaPrintModeId;

            PrintModeContainers.Clear();

            var selectedItem = SelectedItems?.FirstOrDefault();

            // Only a saved preset with a positive Id gets print modes; otherwise the list stays
            // empty and the selection clears.
            if (selectedItem != null && selectedItem.Id > 0)
            {
                var mediaInfoSubset = selectedItem.MediaInfoSubset;

                if (mediaInfoSubset != null)
                {
                    var lantavoMediaInfo = _mediaInfoController.GetMediaInfo(mediaInfoSubset.Identifier);

                    if (lantavoMediaInfo != null)
                    {
                        // Only the first colorant compatibility of the active media info version
                        // is used. A null version, compatibility or print mode set leads to the
                        // error trace below.
                        var mediaColorantCompatibility = lantavoMediaInfo.ActiveMediaInfoVersion()?.MediaColorantCompatibilities.FirstOrDefault();
                        var printModes = mediaColorantCompatibility?.PrintModes;

                        if (printModes != null)
                        {
                            foreach (var printMode in printModes)
                            {
                                var printModeContainer = new LantavoProfilingWizardPrintModeContainer(mediaInfoSubset.Identifier, printMode, mediaColorantCompatibility.ColorantTypes);
                                printModeContainer.DisplayString = ConcatinateTagsToString(printModeContainer.PrintMode);
                                printModeContainer.UsedBy = GetUsedByPrintQualityDisplayName(printMode.GetAllTags());
                                PrintModeContainers.Add(printModeContainer);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceError("Could not get print modes for media {0} ({1}).", lantavoMediaInfo.DisplayName, lantavoMediaInfo.MediaId);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceError("Could not get media for identifier {0}.", mediaInfoSubset.Identifier);
                    }
                }
            }

            if (lastSelected == null)
            {
                SelectedPrintMode = null;
            }
            else
            {
                // If the previously selected print mode no longer exists, the selection becomes
                // null.
                SelectedPrintMode = PrintModeContainers.FirstOrDefault(x => x.MediaId.MediaId == lastSelected.MediaId && x.PrintMode.Id == lastSelected.PrintModeId);
            }
        }

        /// <summary>
        /// Concatinates the tags of a PrintMode in a comma separated string.
        /// </summary>
        /// <param name="printMode">The PrintMode.</param>
        /// <returns>The concatinated string.</returns>
        private string ConcatinateTagsToString(LantavoPrintMode printMode)
        {
            // Example: tag ids 3 and 5 found as "Fast" and "Glossy" yield "Fast, Glossy, ", which
            // is trimmed to "Fast, Glossy". Unknown tag ids are skipped. No tags, no tag
            // controller or no found tag returns the print mode DisplayName.
            string sRet;
            StringBuilder displayCaption = new StringBuilder();
            var printModeTags = printMode.GetAllTags();

            if ((printModeTags.Count > 0) && (_mediaTagController != null))
            {
                foreach (int tagId in printModeTags)
                {
                    var printModeTag = _mediaTagController.PrintModeTags.FirstOrDefault(x => x.Id == tagId);

                    if (printModeTag != null)
                    {
                        // A non-blank localization key wins over the tag's DisplayName.
                        displayCaption.Append((!String.IsNullOrWhiteSpace(printModeTag.LocalizationKey)
                                       ? LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(printModeTag.LocalizationKey)
                                       : printModeTag.DisplayName) + SEPARATOR);
                    }
                }

                // Requires more than one separator's length. A single caption that is empty leaves
                // exactly ", " behind and falls back to DisplayName.
                if (displayCaption.Length > SEPARATOR.Length)
                {
                    displayCaption.Remove(displayCaption.Length - SEPARATOR.Length, SEPARATOR.Length);

                    var caption = displayCaption.ToString();
                    sRet = !String.IsNullOrWhiteSpace(caption) ? caption : printMode.DisplayName;
                }
                else
                {
                    sRet = printMode.DisplayName;
                }
            }
            else
            {
                sRet = printMode.DisplayName;
            }

            return sRet;
        }

        // Null tags throw. For each tag id, every active print quality preset with that
        // PrintModeTagId is appended, so a preset name can appear twice if it matches two tags.
        private string GetUsedByPrintQualityDisplayName(IEnumerable<int> printModeTags)
        {
            if (printModeTags == null)
            {
                throw new ArgumentNullException(nameof(printModeTags));
            }

            string retVal;
            var usedByPrintQualityDisplayName = new StringBuilder();

            foreach (var tagId in printModeTags)
            {
                var printQualityPresets = _printQualityPresetProvider.ActiveListEntries.Where(x => x.PrintModeTagId == tagId);

                foreach (var printQualityPreset in printQualityPresets)
                {
                    usedByPrintQualityDisplayName.Append(printQualityPreset.DisplayName + SEPARATOR);
                }
            }

            // Example: presets "Draft" and "Best" give "Draft, Best, ", which is trimmed to
            // "Draft, Best". With no match the result is String.Empty, not null.
            if (usedByPrintQualityDisplayName.Length > SEPARATOR.Length)
            {
                usedByPrintQualityDisplayName.Remove(usedByPrintQualityDisplayName.Length - SEPARATOR.Length, SEPARATOR.Length);
                retVal = usedByPrintQualityDisplayName.ToString();
            }
            else
            {
                retVal = String.Empty;
            }

            return retVal;
        }

        private void UpdateIsStartWizardPossible()
        {
            // Requires a selection, a host printer that supports colour, exactly one selected
            // item, an Id of zero or more, and an active item. The && chain short-circuits, so
            // HostPrinter and First are touched only after their earlier checks pass.
            IsStartWizardPossible = SelectedItems != null && _targetProvider.HostPrinter != null /* For this check SelectedMediaPreset is not important*/ && /* Check if printer has color*/
                                   _targetProvider.HostPrinter.PrinterDescription.SupportsColor && /* Only on simple selection is allowed to start wizard*/
                                   SelectedItems.Count() == 1 /* Selected item can't be the Create-New-Dummy value*/ && SelectedItems.First().Id >= 0 /* Only Active media are allowed to start wizard */ && SelectedItems.First().IsActive;
        }

        private void UpdateMediaInfoTemplates()
        {
            // The old template is kept so that after the rebuild the same entry can be reselected
            // by DisplayName. Otherwise the first template is chosen, or null when the list is
            // empty.
            var oldMediaInfoTemplate = MediaTemplate;
            MediaTemplates.Clear();
            if (_mediaPresetController.MediaTemplates != null)
            {
                foreach (var mediaTemplate in _mediaPresetController.MediaTemplates)
                {
                    MediaTemplates.Add(mediaTemplate);
                }
            }

            if (oldMediaInfoTemplate != null)
            {
                MediaTemplate = MediaTemplates.FirstOrDefault(x => x.DisplayName == oldMediaInfoTemplate.DisplayName) ?? MediaTemplates.FirstOrDefault();
            }
            else
            {
                MediaTemplate = MediaTemplates.FirstOrDefault();
            }
        }

        private static string InfoStringConcat(string stateInfo, string stateInfoPart)
        {
            // Blank or whitespace-only parts are skipped entirely, separator included.
            if (!String.IsNullOrWhiteSpace(stateInfoPart))
            {
                stateInfo += stateInfoPart;

                if (!String.IsNullOrWhiteSpace(stateInfo))
                {
                    stateInfo += SEPARATOR;
                }
            }

            return stateInfo;
        }

        private static string InfoStringFinalize(string stateInfo)
        {
            if (!String.IsNullOrWhiteSpace(stateInfo))
            {
                if (stateInfo.EndsWith(SEPARATOR, StringComparison.OrdinalIgnoreCase))
                {
                    // Removes only the last separator; separators between parts stay.
                    stateInfo = stateInfo.Substring(0, stateInfo.LastIndexOf(SEPARATOR, StringComparison.OrdinalIgnoreCase));
                }
            }

            return stateInfo;
        }

        private void UpdateUsedByOfPrintModeContainers()
        {
            foreach (var printModeContainer in PrintModeContainers)
            {
                printModeContainer.UsedBy = GetUsedByPrintQualityDisplayName(printModeContainer.PrintMode.GetAllTags());
            }
        }

        private void UpdateMediaInfoTemplatesEnabled()
        {
            // A null EditorItemId counts as saved; only a negative id marks an unsaved new item.
            MediaNeedsToBeSaved = EditorItemId != null && EditorItemId.Value < 0;
            // Example: an editable new item with an Unsupported tag type still needs saving but
            // keeps its templates disabled.
            MediaTemplatesEnabled = IsEditorItemEditable && MediaNeedsToBeSaved && MediaTagType != LantavoTagType.Unsupported;
        }

        /// <summary>
        /// Interface method to update all UI related states of this ViewModel
        /// </summary>
        public void UpdateUi()
        {
            // IsWorkItemsVisible depends on IsStartWizardPossible, so the wizard check has to come
            // before it.
            CalculateApplyChangesCommandEnabled();
            UpdateIsStartWizardPossible();
            UpdateIsWorkItemsVisible();
        }

        private void UpdateIsWorkItemsVisible()
        {
            // Work items show only when the wizard may start and at least one pending container is
            // checked.
            IsWorkItemsVisible = IsStartWizardPossible && _printModeContainersForCalibration.Any(x => x.IsChecked);
        }

        private async Task ApplyChangesActionAsync()
        {
            // Exchange returns the previous value, so only the call that finds 0 runs the apply. A
            // concurrent second call takes the else branch and only sets the state text.
            if (Interlocked.Exchange(ref _applyChangesAction, 1) == 0)
            {
                try
                {
                    ApplyProfLibActionStateInfo = string.Empty;

                    //If no action is pending then start apply process
                    using (new LantavoWaitCurser(
                        () =>
                        {
                            ApplyProfLibActionStateInfo = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_MediaSetupEditorString_ApplyingChanges");
                        },
                        () =>
                        {
                            ApplyProfLibActionStateInfo = string.Empty;
                        }))
                    {
                        // A snapshot is taken so that the background task never enumerates the
                        // field list, which CreateProfileWorkItems or cancel may change meanwhile.
                        var containersForCalibration = _printModeContainersForCalibration.ToList();
                        var calibrationApplied = false;
                        var task = Task.Run(() =>
                        {
                            // With nothing checked no upload starts, calibrationApplied stays
                            // false and the pending list is left untouched.
                            if (containersForCalibration.Any(x => x.IsChecked))
                            {
                                foreach (var container in containersForCalibration)
                                {
                                    if (container.IsChecked)
                                    {
                                        LantavoTracer.TraceInfo("Active WorkItem={0}", container.PrintMode.DisplayName);
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Inactive WorkItem={0}", container.PrintMode.DisplayName);
                                    }
                                }

                                // one file per group
                                // there might be three files per media, e.g. different ICC profiles for different colorant types
                                var profiles = containersForCalibration.Where(x => x.IsChecked && !string.IsNullOrEmpty(x.ProfileFilename)).GroupBy(x => x.ProfileFilename);
                                foreach (var profile in profiles)
                                {
                                    // A fresh Guid per upload is the key that ties the
                                    // transfer-ended event back to its identifiers.
                                    var customId = Guid.NewGuid();
                                    var fileInfo = new LantavoFileInfoBasic(profile.Key);
                                    
                                    // The identifiers, including the active print mode version,
                                    // are built here by ToList, before the upload starts. Each
                                    // print mode needs exactly one version with IsActive set at
                                    // this point, or First throws.
                                    var printModeIdentifiers = profile.Select(x => new LantavoMediaPrintModeIdentifier
                                    {
                                        MediaId = x.MediaId.MediaId,
                                        MediaVersionId = x.MediaId.MediaVersionId,
                                        MediaGroupId = x.MediaId.MediaGroupId,
                                        PrintModeId = x.PrintMode.Id,
                                        PrintModeVersionId = x.PrintMode.PrintModeVersions.First(y => y.IsActive).Id,
                                        ColorantType = x.ColorantTypes,
                                    }).ToList();
                                    // The identifiers are stored before the upload is initiated.
                                    // The ended handler removes them by the same Guid.
                                    _iccTransfers.TryAdd(customId, printModeIdentifiers);
                                    // The upload is started with the ICC profile category and the
                                    // Guid as its custom id.
                                    _fileTransferController.InitiateFileInteraction(customId, LantavoInteractionCategory.IccProfile, fileInfo, null, null);
                                }

                                calibrationApplied = true;
                            }
                        });

                        try
                        {
                            // Resuming on the captured context keeps the list removal below off
                            // the worker thread.
                            await task.ConfigureAwait(true);

                            if (calibrationApplied)
                            {
                                // Removes every container in the snapshot, unchecked ones
                                // included; items added after the snapshot stay pending.
                                foreach (var container in containersForCalibration)
                                {
                                    _printModeContainersForCalibration.Remove(container);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // On failure the pending list is kept and the UI states are
                            // recalculated.
                            LantavoTracer.TraceException(exception);
                            UpdateUi();
                            return;
                        }
                    }
                }
                finally
                {
                    // Runs on every exit path, including the early return, so a later apply can
                    // start again.
                    Interlocked.Exchange(ref _applyChangesAction, 0);
                }
            }
            else
            {
                // Shown through StateInfo while the earlier apply is still running.
                ApplyProfLibActionStateInfo = "applying changes already started";
            }
        }

        /// <summary>
        /// Gets whether there are any work items which can be processed.
        /// </summary>
        private bool ApplyChangesPossible()
        {
            // Reports false while an apply is in progress, even if checked work items exist.
            if (_applyChangesAction == 0)
            {
                return _printModeContainersForCalibration.Any(x => x.IsChecked);
            }

            return false;
        }

        /// <summary>
        /// Event triggered when an item has to be saved by the user.
        /// </summary>
        public event EventHandler ItemSavePending;

        // Both overloads raise ItemSavePending through the Raise helper; the parameterless one
        // supplies new EventArgs.
        protected void OnItemSavePending(EventArgs e)
        {
            ItemSavePending.Raise(this, e);
        }

        protected void OnItemSavePending()
        {
            ItemSavePending.Raise(this, new EventArgs());
        }
    }

}
