/*
 * Keeps the client's single host printer and its list of print services in step with the server,
 * and builds from the printer's installed feeders a list of media sizes for selection. The base
 * class receives a mapping from the Inst and Pis change kinds to two task execution helpers. Their
 * workers fetch data only while logged on and apply it through LantavoDispatcherHelper at normal
 * priority. Setting HostPrinter raises PropertyChanged, and the handler for that event moves the
 * media-size subscription to the new printer and rebuilds the feeder list. A change of
 * MediaIdAsString or of the printer's media sizes also rebuilds the list, which is merged into an
 * internal collection that RollSizesWrapper exposes as checkable items.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoTargetController : LantavoController, ILantavoTargetController
    {
        #region Public properties

        /// <summary>
        /// The identifier of the <see cref="HostPrinter"/> property.
        /// </summary>
        public const string HostPrinterPropertyName = "HostPrinter";

        /// <inheritdoc />
        public LantavoInstalledPrinter HostPrinter
        {
            get => _hostPrinter;
            set
            {
                // Equality is by reference, so a different instance with identical content still
                // counts as a change. Assigning the current instance raises no events.
                if (!ReferenceEquals(_hostPrinter, value))
                {
                    _hostPrinter = value;
                    // PropertyChanged is raised first, so This_PropertyChanged re-registers the
                    // printer and rebuilds the feeder list before HostPrinterChanged subscribers
                    // run.
                    OnPropertyChanged(HostPrinterPropertyName);
                    OnHostPrinterChanged();
                }
            }
        }

        /// <inheritdoc />
        public ObservableCollection<LantavoPrintServiceInfo> PrintServices { get; }

        /// <inheritdoc />
        public bool HasFolder => HostPrinter?.PrinterStateInfo.Folder?.Installed.Installed ?? false;

        /// <inheritdoc />
        public event EventHandler<EventArgs> HostPrinterChanged;

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTargetController"/> class.
        /// </summary>
        /// <param name="communicationContext">An <see cref="LantavoCommunicationContext"/> used to communicate with the LANTAVO server.</param>
        /// <param name="changesManager">An <see cref="ILantavoChangesManager"/> used to check server changes.</param>
        /// <param name="connectionController">An <see cref="ILantavoConnectionController"/> object providing te connection state.</param>
        /// <param name="providers">An <see cref="ILantavoProviders"/> object that will be updated with this instance as <see cref="ILantavoTargetProvider"/> and <see cref="ILantavoMediaSizeProvider"/>.</param>
        public LantavoTargetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            // A null providers argument throws here, before any field is set or this instance is
            // registered.
            providers = providers ?? throw new ArgumentNullException(nameof(providers));

            _hostPrinter = null;
            PrintServices = new ObservableCollection<LantavoPrintServiceInfo>();

            // This one instance serves as both the target provider and the media size provider.
            providers.TargetProvider = this;
            providers.MediaSizeProvider = this;

            _executorUpdateHostPrinter = new LantavoTaskExecutionHelper("TargetController-UpdateAllTargets")
                .SetWorker(UpdateHostPrinterViaExecutionHelperAsync);

            _executorUpdatePrintServices = new LantavoTaskExecutionHelper("TargetController-UpdatePrintServices")
                .SetWorker(UpdatePrintServicesViaExecutionHelperAsync);

            // only used internal
            _feederInfoList = new ObservableCollection<LantavoRollSizeInfoHelper>();

            // Each source entry becomes a LantavoCheckableRollSizeInfoHelper through
            // ConvertFromRollSizeInfo. The clean-up callback does nothing.
            RollSizesWrapper = new LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper>(ConvertFromRollSizeInfo, CleanRollSizeInfoHelper)
            {
                SourceItems = new ReadOnlyObservableCollection<LantavoRollSizeInfoHelper>(_feederInfoList)
            };

            // The handler is attached before any property is set, so later HostPrinter and
            // MediaIdAsString changes rebuild the feeder list.
            PropertyChanged += This_PropertyChanged;
            // Both _registeredHostPrinter and HostPrinter are null at this point, so the reference
            // check inside makes this call a no-op.
            RegisterHostPrinter(HostPrinter);

            // update the internal feeder info list
            UpdateFeederInfoListInternal();

            // Inst changes run the host printer update and Pis changes run the print service
            // update.
            FinalizeConstructor(null, new ChangeDictionary
            {
                { LantavoChanges.Inst, _executorUpdateHostPrinter },
                { LantavoChanges.Pis, _executorUpdatePrintServices }
            });
        }

        #endregion Constructor

        #region Event handlers

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null argument is ignored.
            if (e != null)
            {
                if (e.PropertyName == HostPrinterPropertyName)
                {
                    // The old printer's media-size handler is detached before the list is rebuilt,
                    // so only the current printer's collection triggers later rebuilds.
                    RegisterHostPrinter(HostPrinter);
                    UpdateFeederInfoListInternal();
                }
                else if (e.PropertyName == MediaIdAsStringPropertyName)
                {
                    // Available sizes depend on MediaIdAsString, so the constraint flags have to
                    // be recomputed.
                    UpdateFeederInfoListInternal();
                }
            }
        }

        #endregion Event handlers

        #region Public methods

        /// <inheritdoc />
        public void UpdateTarget(LantavoInstalledPrinter installedPrinter)
        {
            // A null printer is ignored silently and nothing is sent.
            if (installedPrinter != null)
            {
                // The asynchronous call is started without being awaited here. WaitNot receives a
                // label naming this class and method.
                CommunicationContext.ExecuteAsync(
                    service => service.ServiceUpdateInstalledPrinter(installedPrinter),
                    "service.ServiceUpdateInstalledPrinter(installedPrinter)",
                    nameof(UpdateTarget))
                    .WaitNot($"{nameof(LantavoTargetController)}.{nameof(UpdateTarget)}");
            }
        }

        /// <inheritdoc />
        public void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter)
        {
            // This call is synchronous, unlike UpdateTarget.
            CommunicationContext.Execute(service => service.ServiceExecuteHostPrinterAction(openApiExecuteFunction, additionalParameter), "service.ServiceExecuteHostPrinterAction(function, additionalParameter)", nameof(ExecuteHostPrinterAction));
        }

        /// <inheritdoc />
        public void ResetHostPrinterCounter(LantavoHostPrinterCounterReset hostPrinterCounterReset)
        {
            CommunicationContext.Execute(service => service.ServiceResetHostPrinterCounter(hostPrinterCounterReset), "service => service.ServiceResetHostPrinterCounter(option)", nameof(ResetHostPrinterCounter));
        }

        /// <inheritdoc />
        public ILantavoTarget GetTargetById(long targetId)
        {
            // Only the current host printer can be found. With no host printer, ?.Id yields null,
            // which never equals a long, so the result is null.
            if (_hostPrinter?.Id == targetId)
            {
                return _hostPrinter;
            }

            return null;
        }

        #endregion Public methods

        #region Event triggering helper methods

        private void OnHostPrinterChanged()
        {
            // A new EventArgs instance is created for each raise.
            HostPrinterChanged.Raise(this, new EventArgs());
        }

        #endregion Event triggering helper methods

        #region Execution helper methods

        private async Task UpdateHostPrinterViaExecutionHelperAsync()
        {
            // When not logged on, newTarget stays null, and the dispatcher step below then clears
            // an existing host printer.
            LantavoInstalledPrinter newTarget = null;

            var isLoggedOn = ConnectionController.IsLoggedOn;

            if (isLoggedOn)
            {
                newTarget = CommunicationContext.Execute(
                    service => service.ServiceGetInstalledPrinter(),
                    "service.ServiceGetInstalledPrinters()",
                    nameof(UpdateHostPrinterViaExecutionHelperAsync));
            }

            // If the Ids match, the existing instance is updated in place and keeps its reference.
            // No PropertyChanged is raised then, so the feeder list is not rebuilt by this path.
            // Only HostPrinterChanged is raised. A different Id, or a null result, goes through
            // the setter. If both are null, nothing happens.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                if (_hostPrinter != null)
                {
                    if (_hostPrinter.Id == newTarget?.Id)
                    {
                        _hostPrinter.CopyPropertiesFrom(newTarget);
                        OnHostPrinterChanged();
                    }
                    else
                    {
                        HostPrinter = newTarget;
                    }
                }
                else if (newTarget != null)
                {
                    HostPrinter = newTarget;
                }
            }).ConfigureAwait(false);
        }

        private async Task UpdatePrintServicesViaExecutionHelperAsync()
        {
            // If not logged on, or if the server returns null, the result becomes an empty array
            // and the collection below is cleared.
            IEnumerable<LantavoPrintServiceInfo> receivedPrintServices = ConnectionController.IsLoggedOn ? CommunicationContext.Execute(
                service => service.ServiceGetPrintServiceInfos(),
                    "service.ServiceGetPrintServiceInfos()",
                    nameof(UpdatePrintServicesViaExecutionHelperAsync))
                : null;
            receivedPrintServices = receivedPrintServices ?? Array.Empty<LantavoPrintServiceInfo>();

            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Observers see a clear followed by one add per service, not a single replacement.
                PrintServices.Clear();
                foreach (var receivedPrintService in receivedPrintServices)
                {
                    PrintServices.Add(receivedPrintService);
                }
            }).ConfigureAwait(false);
        }

        #endregion Execution helper methods

        #region ILantavoMediaSizeProvider

        /// <summary>
        /// Two entries match when both FeederMediaSizeId and FeederType are equal. UpdateFrom uses
        /// this to pair old entries with rebuilt ones.
        /// </summary>
        private static readonly IEqualityComparer<LantavoRollSizeInfoHelper> _rollSizeInfoHelperComparer = new LantavoDelegateComparer<LantavoRollSizeInfoHelper>((a, b) => a.FeederMediaSizeId == b.FeederMediaSizeId && a.FeederType == b.FeederType);

        /// <inheritdoc />
        public LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> RollSizesWrapper { get; }

        /// <summary>
        /// The identifier of the <see cref="MediaIdAsString"/> property.
        /// </summary>
        public const string MediaIdAsStringPropertyName = "MediaIdAsString";

        private string _mediaIdAsString;

        /// <inheritdoc />
        public string MediaIdAsString
        {
            get => _mediaIdAsString;
            set
            {
                // The comparison ignores case, so changing only the letter case does not store the
                // value or trigger a rebuild.
                if (string.Equals(_mediaIdAsString, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _mediaIdAsString = value;
                // Raising this makes This_PropertyChanged rebuild the feeder list with the new
                // media id.
                OnPropertyChanged(MediaIdAsStringPropertyName);
            }
        }

        private LantavoInstalledPrinter _hostPrinter;
        /// <summary>
        /// Records which printer instance currently has HostPrinterMediaSizes_CollectionChanged
        /// attached, so the handler can be detached from it later.
        /// </summary>
        private LantavoInstalledPrinter _registeredHostPrinter;
        private readonly LantavoTaskExecutionHelper _executorUpdateHostPrinter;
        private readonly LantavoTaskExecutionHelper _executorUpdatePrintServices;

        private readonly ObservableCollection<LantavoRollSizeInfoHelper> _feederInfoList;

        /// <summary>
        /// Wraps each entry for RollSizesWrapper.
        /// </summary>
        private static LantavoCheckableRollSizeInfoHelper ConvertFromRollSizeInfo(LantavoRollSizeInfoHelper rollSizeInfo)
        {
            return new LantavoCheckableRollSizeInfoHelper(rollSizeInfo);
        }

        private static void CleanRollSizeInfoHelper(LantavoRollSizeInfoHelper rollSizeInfo, LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
        {
        }

        /// <summary>
        /// Rebuilds the full list each time and merges it into _feederInfoList. For example, take a
        /// FeederSlot1 with possible size Ids 1 and 2, where only Id 1 is available for the current
        /// media. The result is Auto, then Id 1 with its flag true, then Id 2 with its flag false.
        /// </summary>
        private void UpdateFeederInfoListInternal()
        {
            // The Auto entry comes first even when there is no host printer.
            var orgTrays = new List<LantavoRollSizeInfoHelper>
            {
                new LantavoRollSizeInfoHelper(LantavoFeederType.FeederAutoSelect, "Auto") // the Auto-feeder is always listed.
            };

            var possSizedTrays = new List<LantavoRollSizeInfoHelper>();
            var possSizedManualFeeder = new List<LantavoRollSizeInfoHelper>();

            // This flag becomes true on the first installed ManualFeeder and keeps later manual
            // feeders from adding sizes again.
            var haveBeenAMediaSizeProcessed = false;

            if (_hostPrinter != null)
            {
                // Feeders that are not installed contribute nothing.
                var installed = _hostPrinter.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed);

                // These flags limit processing to the first FeederSlot1 and the first
                // FeederAutoSelect feeder respectively.
                var trayOne = false;
                var manualFeeders = false;

                foreach (var feeder in installed)
                {
                    IEnumerable<LantavoMillimeterSizePlain> availableSizes = null, possibleSizes = null, mediaSizes = null;
                    // Any other feeder type leaves all three size lists null and adds no entries.
                    switch (feeder.Type)
                    {
                        case LantavoFeederType.ManualFeeder:
                            // Possible sizes for a manual feeder go into mediaSizes, not
                            // possibleSizes, so they end up in the manual list below.
                            if (!haveBeenAMediaSizeProcessed)
                            {
                                // This just need to be done once
                                mediaSizes = _hostPrinter.GetPossibleSizes(feeder.Type);
                                availableSizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, feeder.Type);
                                haveBeenAMediaSizeProcessed = true;
                            }
                            break;

                        case LantavoFeederType.FeederSlot1:
                            if (!trayOne)
                            {
                                trayOne = true;
                                availableSizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, feeder.Type);
                                possibleSizes = _hostPrinter.GetPossibleSizes(feeder.Type);
                            }
                            break;

                        case LantavoFeederType.FeederAutoSelect:
                            if (!manualFeeders)
                            {
                                manualFeeders = true;
                                availableSizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, feeder.Type);
                                possibleSizes = _hostPrinter.GetPossibleSizes(feeder.Type);
                            }
                            break;
                    }

                    // Tray and auto-select sizes are collected here, with one entry per possible
                    // size, flagged by availability.
                    if (possibleSizes != null)
                    {
                        // Take all the sizes for each feeder that printer could process in order to show the possible feeders enabled or disabled.
                        // Possible Tray-feeder sizes:
                        foreach (var possibleSize in possibleSizes)
                        {
                            // The flag is true when a size with the same Id appears in
                            // availableSizes. It is false when availableSizes is null.
                            var possibleSizeConstraintActive = availableSizes != null &&
                                availableSizes.FirstOrDefault(x => x.Id == possibleSize.Id) != null;

                            possSizedTrays.Add(new LantavoRollSizeInfoHelper(
                                feeder.Type,
                                possibleSize.Id,
                                possibleSizeConstraintActive,
                                possibleSize.Width,
                                possibleSize.Height,
                                possibleSize.DisplayName));
                        }
                    }
                    // Manual feeder sizes are collected separately so they can be appended after
                    // all tray sizes.
                    if (mediaSizes != null)
                    {
                        // Possible Manual-fed Sizes:
                        foreach (var possibleSize in mediaSizes)
                        {
                            var possibleSizeConstraintActive = availableSizes != null &&
                                availableSizes.FirstOrDefault(x => x.Id == possibleSize.Id) != null;

                            possSizedManualFeeder.Add(new LantavoRollSizeInfoHelper(
                                feeder.Type,
                                possibleSize.Id,
                                possibleSizeConstraintActive,
                                possibleSize.Width,
                                possibleSize.Height,
                                possibleSize.DisplayName));
                        }
                    }
                }
            }

            // Final order is Auto first, then tray sizes in feeder order, then manual feeder
            // sizes.
            orgTrays.AddRange(possSizedTrays); // The Possible trays should be listed here.
            if (haveBeenAMediaSizeProcessed)
            {
                orgTrays.AddRange(possSizedManualFeeder); // If a manual feeder has been processed we also list its sizes here.
            }

            // Entries that match by the comparer have the new entry's content copied into them
            // through CopyContentFrom.
            _feederInfoList.UpdateFrom(orgTrays, _rollSizeInfoHelperComparer, (entry, other) =>
            {
                entry.CopyContentFrom(other);
            });
        }

        #endregion ILantavoMediaSizeProvider

        #region RegisterPrinter

        private void RegisterHostPrinter(LantavoInstalledPrinter newHostPrinter)
        {
            // Passing the already registered instance does nothing, which keeps the handler from
            // being attached twice.
            if (!ReferenceEquals(_registeredHostPrinter, newHostPrinter))
            {
                if (_registeredHostPrinter != null)
                {
                    _registeredHostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged -= HostPrinterMediaSizes_CollectionChanged;
                }
                // _hostPrinter is assigned directly, without raising PropertyChanged or
                // HostPrinterChanged.
                _hostPrinter = newHostPrinter;
                _registeredHostPrinter = newHostPrinter;
                if (_registeredHostPrinter != null)
                {
                    _registeredHostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged += HostPrinterMediaSizes_CollectionChanged;
                }
            }
        }

        private void HostPrinterMediaSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the registered printer's media sizes, of whatever kind, triggers a
            // full rebuild.
            UpdateFeederInfoListInternal();
        }

        #endregion RegisterPrinter
    }
}
