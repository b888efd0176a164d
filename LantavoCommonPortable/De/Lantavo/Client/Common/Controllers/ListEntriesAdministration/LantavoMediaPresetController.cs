/*
 * Turns the media known to the ILantavoMediaInfoController for the current host printer into
 * LantavoMediaPreset entries, and writes edited presets back as create, clone, change or delete
 * calls. A host printer change swaps the tracked printer, moves the PropertyChanged subscription
 * to it, resets, reloads media type slots, and then refreshes templates before collections. Media
 * info changes and changes to the printer's default media refresh only the collections. _syncLock
 * guards the printer, slots and templates, and template refreshes run through a
 * LantavoTaskExecutionHelper that applies results via LantavoDispatcherHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    /// <summary>
    /// The MediaPresetController derived from LantavoListEntryPseudoController (subclass of ILantavoController). Handles the client Media Presets.
    /// </summary>
    public sealed class LantavoMediaPresetController : LantavoListEntryPseudoController<LantavoMediaPreset>, ILantavoMediaPresetController
    {
        /// <summary>
        /// Source of the printer's media info subsets and templates, and target of every create,
        /// clone, change and delete call made by AddOrUpdateListEntriesAsync.
        /// </summary>
        private readonly ILantavoMediaInfoController _mediaInfoController;
        private readonly ILantavoTargetProvider _targetProvider;

        /// <summary>
        /// The available media templates.
        /// </summary>
        public ReadOnlyObservableCollection<LantavoMediaInfoSubset> MediaTemplates { get; }

        /// <summary>
        /// Backing list behind MediaTemplates; it is cleared and refilled only in
        /// UpdateMediaInfoTemplates, under _syncLock.
        /// </summary>
        private readonly ObservableCollection<LantavoMediaInfoSubset> _mediaTemplates = new ObservableCollection<LantavoMediaInfoSubset>();
        /// <summary>
        /// Copy of the printer's AvailableMediaTypeSlots, used to label templates by matching their
        /// media type number.
        /// </summary>
        private readonly Collection<LantavoMediaTypeSlot> _mediaTypeSlots = new Collection<LantavoMediaTypeSlot>();
        /// <summary>
        /// Guards _installedPrinter, _mediaTypeSlots and _mediaTemplates across the event handlers,
        /// the executor worker and the dispatcher.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Null means there is no printer: writes are skipped, RetrieveListEntries returns an empty
        /// list, and the template list ends up empty.
        /// </summary>
        private LantavoInstalledPrinter _installedPrinter;

        /// <summary>
        /// Acts as Mutex; ensures 1 active Task at most.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateMediaTemplates;

        /// <summary>
        /// Constructor:
        /// </summary>
        /// <param name="mediaInfoController">The ILantavoMediaInfoController</param>
        /// <param name="targetProvider">The ILantavoTargetProvider.</param>
        public LantavoMediaPresetController(
            [NotNull] ILantavoMediaInfoController mediaInfoController,
            [NotNull] ILantavoTargetProvider targetProvider)
        {
            MediaTemplates = new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(_mediaTemplates);

            _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));
            _targetProvider = targetProvider ?? throw new ArgumentNullException(nameof(targetProvider));

            _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;
            _targetProvider.HostPrinterChanged += TargetProvider_HostPrinterChanged;

            // The worker must be set before the call below, because UpdatePrinterAsync reaches
            // UpdateMediaTemplatesAsync, which uses this field.
            _executorUpdateMediaTemplates = new LantavoTaskExecutionHelper("MediaPresetController-UpdateMediaTemplates")
                .SetWorker(UpdateMediaTemplatesViaExecutionHelperAsync);

            // Loads the current host printer without blocking the constructor; the task goes to
            // WaitNot with a label naming this call instead of being waited on.
            UpdatePrinterAsync(_targetProvider.HostPrinter).WaitNot($"{nameof(LantavoMediaPresetController)}.{nameof(UpdatePrinterAsync)}");
        }

        /// <summary>
        /// Detaches the handlers added in the constructor, so the media info controller and the
        /// target provider no longer call into this instance.
        /// </summary>
        public void Cleanup()
        {
            _mediaInfoController.MediaInfoSubsetsForTargetChanged -= MediaInfoController_MediaInfoSubsetsForTargetChanged;
            _targetProvider.HostPrinterChanged -= TargetProvider_HostPrinterChanged;
        }

        /// <summary>
        /// Applies each edited preset to the media info controller on a thread pool task and
        /// returns one (Name, Id, Accepted) tuple for each entry handled. The entries sequence is
        /// enumerated on that task, not at call time.
        /// </summary>
        public override Task<IEnumerable<(string, int, bool)>> AddOrUpdateListEntriesAsync(IEnumerable<LantavoMediaPreset> entries)
        {
            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            return Task.Run<IEnumerable<(string Name, int Id, bool Accepted)>>(() =>
            {
                var result = new List<(string Name, int Id, bool Accepted)>();
                // Without an installed printer, no entry is touched and the result is empty.
                if (_installedPrinter != null)
                {
                    foreach (var entry in entries)
                    {
                        var id = entry.Id;
                        var mediaInfoSubset = entry.MediaInfoSubset;
                        // An Id of zero or less marks a new preset. For example, Id 0 goes to the
                        // create path, while Id 17 goes to the update or delete path.
                        if (entry.Id <= 0)
                        {
                            //** new; delta action: create preset
                            LantavoTracer.TraceInfo("AddOrUpdateListEntries: new - {0}", entry.Trace());
                            // With no subset, or a subset whose MediaId is 0, the medium is
                            // created from a template using the entry's media type and subtype
                            // parameters. Otherwise an existing medium is cloned.
                            if (mediaInfoSubset == null || mediaInfoSubset.Identifier.MediaId == default(long))
                            {
                                _mediaInfoController.CreateMediaByCloningTemplate(
                                    _installedPrinter.Id,
                                    entry.MediaTypeParameter,
                                    entry.MediaSubTypeParameter,
                                    entry.DisplayName,
                                    entry.IsActive);
                            }
                            else
                            {
                                //** a previous subset modification state (edit, reorder, pos change) is provided via mediaInfoSubset
                                //** here we have to retrieve the original object first
                                var originalMediaInfoSubset = _mediaInfoController.GetAllMediaInfoSubsetsForTarget(_installedPrinter.Id)
                                        .FirstOrDefault(q => q.Identifier.MediaId == mediaInfoSubset.Identifier.MediaId);

                                if (originalMediaInfoSubset != null)
                                {
                                    _mediaInfoController.CreateMediaByCloningMedia(
                                        originalMediaInfoSubset.Identifier.MediaId,
                                        originalMediaInfoSubset.Identifier.MediaGroupId,
                                        entry.DisplayName,
                                        null,
                                        entry.IsActive,
                                        entry.Order);
                                }
                                else
                                {
                                    // If the source medium is no longer listed for the printer,
                                    // only a warning is traced and nothing is created.
                                    LantavoTracer.TraceWarning("Clone medium not possible!");
                                }
                            }
                        }
                        else
                        {
                            // An existing entry without a subset matches no branch, and no call is
                            // made for it.
                            if (mediaInfoSubset != null)
                            {
                                // IsVisible false marks the preset for deletion. Otherwise the
                                // entry's name, active flag and order are pushed with ChangeMedia.
                                if (entry.IsVisible)
                                {
                                    //** update; delta action: update preset
                                    LantavoTracer.TraceInfo("AddOrUpdateListEntries: update - {0}", entry.Trace());
                                    _mediaInfoController.ChangeMedia(
                                        mediaInfoSubset.Identifier.MediaId,
                                        mediaInfoSubset.Identifier.MediaGroupId,
                                        entry.DisplayName,
                                        entry.IsActive,
                                        entry.Order);
                                }
                                else
                                {
                                    //** update; delta action: delete preset
                                    LantavoTracer.TraceInfo("AddOrUpdateListEntries: delete - {0}", entry.Trace());
                                    _mediaInfoController.DeleteMedia(mediaInfoSubset.Identifier.MediaId, mediaInfoSubset.Identifier.MediaGroupId);
                                }
                            }
                        }
                        // Every entry handled here is reported with its incoming Id and Accepted
                        // set to true, whichever branch it took.
                        result.Add((nameof(LantavoMediaPreset), id, true));
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("AddOrUpdateListEntries: entries are null!");
                }
                return result;
            });
        }

        /// <summary>
        /// The handler is async void, so exceptions are caught and traced here. Only the two
        /// default media ids trigger a refresh, because IsInUse in RetrieveListEntries depends on
        /// them.
        /// </summary>
        private async void InstalledPrinter_PropertyChanged(object sender, [NotNull] PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoInstalledPrinter.DefaultColorMediaId):
                    case nameof(LantavoInstalledPrinter.DefaultMonoMediaId):
                        // ConfigureAwait(true) resumes on the captured context, so the handler
                        // continues there after the refresh.
                        await UpdateCollectionsAsync().ConfigureAwait(true);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Any change to the media info subsets for the target refreshes the collections.
        /// TraceExceptionOrCaughtWarning is given TaskCanceledException as the type to treat as a
        /// caught warning.
        /// </summary>
        private async void MediaInfoController_MediaInfoSubsetsForTargetChanged(object sender, EventArgs e)
        {
            try
            {
                await UpdateCollectionsAsync().ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceExceptionOrCaughtWarning<TaskCanceledException>(exception);
            }
        }

        private async void TargetProvider_HostPrinterChanged(object sender, EventArgs e)
        {
            try
            {
                // The new printer is read from _targetProvider.HostPrinter, not from the event
                // arguments.
                await UpdatePrinterAsync(_targetProvider.HostPrinter).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceExceptionOrCaughtWarning<TaskCanceledException>(exception);
            }
        }

        /// <summary>
        /// Switches to a new printer and then reloads templates and collections. The same printer
        /// again does nothing, so repeated events cost no reload.
        /// </summary>
        private async Task UpdatePrinterAsync([CanBeNull] LantavoInstalledPrinter installedPrinter)
        {
            var notSame = _installedPrinter != installedPrinter;
            lock (_syncLock)
            {
                if (notSame)
                {
                    if (_installedPrinter != null)
                    {
                        // Detaching from the old printer first keeps its property changes from
                        // triggering refreshes after it has been replaced.
                        _installedPrinter.PropertyChanged -= InstalledPrinter_PropertyChanged;
                    }

                    _installedPrinter = installedPrinter;

                    if (_installedPrinter != null)
                    {
                        _installedPrinter.PropertyChanged += InstalledPrinter_PropertyChanged;
                    }

                    // Reset and the slot reload run under the lock, so the slots match the new
                    // printer before any template is labeled.
                    Reset();
                    UpdateMediaTypeSlots();
                }
            }

            if (notSame)
            {
                // Templates are awaited before the collections are refreshed.
                await UpdateMediaTemplatesAsync().ConfigureAwait(true);

                await UpdateCollectionsAsync().ConfigureAwait(true);
            }
        }

        private Task UpdateMediaTemplatesAsync()
        {
            // Runs the bound worker through the executor, which by its field comment allows at
            // most one active task.
            return _executorUpdateMediaTemplates.RunAsync(nameof(UpdateMediaTemplatesAsync));
        }

        private Task UpdateMediaTemplatesViaExecutionHelperAsync()
        {
            IEnumerable<LantavoMediaInfoSubset> mediaTemplateSubsets;
            lock (_syncLock)
            {
                // The template query runs under the lock; with no printer, null is passed on,
                // which clears the template list.
                mediaTemplateSubsets = _installedPrinter == null ? null : _mediaInfoController.GetMediaTemplateSubsetsByTargetId(_installedPrinter.Id);
            }

            // The snapshot is applied through the dispatcher, and the returned task completes when
            // that action has run.
            return LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateMediaInfoTemplates(mediaTemplateSubsets));
        }

        private void UpdateMediaInfoTemplates([CanBeNull] IEnumerable<LantavoMediaInfoSubset> mediaTemplateSubsets)
        {
            lock (_syncLock)
            {
                // Rebuilt from scratch each time; a null input leaves the list empty.
                _mediaTemplates.Clear();

                if (mediaTemplateSubsets != null)
                {
                    foreach (var mediaTemplate in mediaTemplateSubsets)
                    {
                        // Resets the extension on the returned subset objects, so a template
                        // without a matching slot shows no suffix.
                        mediaTemplate.DisplayExtension = string.Empty;
                        var mediaTypeParameter = mediaTemplate.MediaType.MediaTypeParameter;
                        if (mediaTypeParameter != null)
                        {
                            int mediaTypeParameterInt;
                            // The parameter must parse as an int to be matched against slot
                            // MediaType. For example, "3" with a slot whose MediaType is 3 and
                            // Slot is "B" gives " (B)", while "x" or a missing slot only traces a
                            // warning.
                            if (int.TryParse(mediaTypeParameter, out mediaTypeParameterInt))
                            {
                                var slot = _mediaTypeSlots.FirstOrDefault(x => x.MediaType == mediaTypeParameterInt);
                                if (slot != null)
                                {
                                    mediaTemplate.DisplayExtension = " ({0})".InvariantFormat(slot.Slot);
                                    LantavoTracer.TraceInfo("Media type slot \"{0} ({1})\" found for media type value {2}.", slot.DisplayName, slot.Slot, mediaTypeParameterInt);
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Could not find media type slot for media type value {0}.", mediaTypeParameterInt);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("The media type parameter {0} of {1} could not be parsed to int.", mediaTypeParameter, mediaTemplate.DisplayName);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("The media {0} does not contain a media type parameter.", mediaTemplate.DisplayName);
                        }

                        // Each template is added whether or not a slot label was found.
                        _mediaTemplates.Add(mediaTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Called under _syncLock from UpdatePrinterAsync. It copies the slots into this
        /// controller's list, and a missing printer or slot collection leaves the list empty.
        /// </summary>
        private void UpdateMediaTypeSlots()
        {
            LantavoTracer.TraceInfo("UpdateMediaTypeSlots ENTER");
            _mediaTypeSlots.Clear();
            if ((_installedPrinter != null) && (_installedPrinter.AvailableMediaTypeSlots != null))
            {
                foreach (var slot in _installedPrinter.AvailableMediaTypeSlots)
                {
                    _mediaTypeSlots.Add(slot);
                }
            }

            LantavoTracer.TraceInfo("UpdateMediaTypeSlots LEAVE: {0} entries found.", _mediaTypeSlots.Count);
        }

        /// <summary>
        /// Builds a new preset for each media info subset of the current printer under the lock;
        /// the list is empty when no printer is set.
        /// </summary>
        public override IEnumerable<LantavoMediaPreset> RetrieveListEntries()
        {
            var listEntries = new List<LantavoMediaPreset>();
            lock (_syncLock)
            {
                if (_installedPrinter != null)
                {
                    foreach (var mediaInfoSubset in _mediaInfoController.GetAllMediaInfoSubsetsForTarget(_installedPrinter.Id))
                    {
                        var item = new LantavoMediaPreset
                        {
                            Id = mediaInfoSubset.Identifier.MediaId.GetHashCode(),
                            DisplayName = mediaInfoSubset.DisplayName,
                            LocalizationKey = mediaInfoSubset.LocalizationKey,
                            IsVisible = true,
                            IsActive = mediaInfoSubset.IsFavorite,
                            Order = mediaInfoSubset.Order,
                            TagType = mediaInfoSubset.Creator == LantavoMediaCreator.Driver ? LantavoTagType.External : LantavoTagType.None,
                            MediaInfoSubset = mediaInfoSubset,
                            MediaTypeParameter = mediaInfoSubset.MediaType.MediaTypeParameter,
                            MediaSubTypeParameter = mediaInfoSubset.MediaType.MediaSubTypeParameter,
                            IsInUse = mediaInfoSubset.IsLoaded
                                    || (mediaInfoSubset.Identifier.MediaId == _installedPrinter.DefaultColorMediaId && _installedPrinter.PrinterDescription.SupportsColor)
                                    || (mediaInfoSubset.Identifier.MediaId == _installedPrinter.DefaultMonoMediaId)
                        };
                        listEntries.Add(item);
                    }
                }
            }

            return listEntries;
        }
    }
}
