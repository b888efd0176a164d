using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Model.ApplicationSettings;
using De.Lantavo.Common.Model.BroadcastSearch;
using De.Lantavo.Common.Model.Json;
using De.Lantavo.Common.SettingModel;

namespace De.Lantavo.Client.XamlTools.ViewModels {
    /// <summary>
    /// Basisklasse der ViewModels, deren jeweilige Sichten jeweils ein <see cref="LantavoJobCollectionList"/> darstellen.
    /// </summary>
    /// <remarks>
    /// Hiervon werden "LantavoPendingJobCollection", "LantavoHistoryJobCollection" und "LantavoStoredJobCollection" abgeleitet.
    /// </remarks>
    public abstract class LantavoClientJobCollectionViewModelBase : LantavoControlViewModel {
        #region private read-only attributes
        private readonly Func<ObservableCollection<LantavoJobItemSubset>> _getQueue;
        private readonly string _queuePropertyName;
        private readonly ILantavoSettingController _settingController;
        private readonly ILantavoScannerController _scannerController;
        #endregion
        

        #region private writable attributes
        private ObservableCollection<LantavoJobItemSubset> _jobItemSubsets;
        private readonly LantavoObservableCollection<ILantavoJobMonitorListItem> _selectedItems;
        private Guid _jobKey = Guid.NewGuid();
        private string _currentUserSid = "-1";
        private bool _featureActiveQueueAdmin;
        private bool _featureActiveQueueEdit;
        private bool _foreignJobsAnonymizing;
        #endregion

        #region protected abstract methods
        /// <summary>
        /// Ermöglicht Spezialisierung des <see cref="ViewModelBase.PropertyChanged"/>-Ereignishandlers.
        /// </summary>
        /// <param name="sender">Der Auslöser.</param>
        /// <param name="e">Ein <see cref="PropertyChangedEventArgs"/>-Objekt mit den auslösungsbegleitenden Informationen.</param>
        protected abstract void HandleConnectionControllerPropertyChanged([SuppressMessage("Codequalität", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Die Variablen können in abgeleiteten Klassen genutzt werden.")] object sender, [SuppressMessage("Codequalität", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Die Variablen können in abgeleiteten Klassen genutzt werden.")] PropertyChangedEventArgs e);
        
        /// <summary>
        /// Ermöglicht Spezialisierung des <see cref="SelectedItems"/>-Collectionhandlers.
        /// </summary>
        /// <param name="sender">Der Auslöser.</param>
        /// <param name="e">Ein <see cref="NotifyCollectionChangedEventArgs"/>-Objekt mit den auslösungsbegleitenden Informationen.</param>
        protected abstract void HandleSelectedItemsCollectionChanged([SuppressMessage("Codequalität", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Die Variablen können in abgeleiteten Klassen genutzt werden.")] object sender, [SuppressMessage("Codequalität", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Die Variablen können in abgeleiteten Klassen genutzt werden.")] NotifyCollectionChangedEventArgs e);
        
        /// <summary>
        /// Ermöglicht Spezialisierung des <see cref="ViewModelBase.PropertyChanged"/>-Ereignishandlers des aktuell gewählten Listenelements.
        /// </summary>
        /// <param name="sender">Der Auslöser.</param>
        /// <param name="e">Ein <see cref="PropertyChangedEventArgs"/>-Objekt mit den auslösungsbegleitenden Informationen.</param>
        protected abstract void HandleSelectedItemPropertyChanged([SuppressMessage("Codequalität", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Die Variablen können in abgeleiteten Klassen genutzt werden.")] object sender, [SuppressMessage("Codequalität", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Die Variablen können in abgeleiteten Klassen genutzt werden.")] PropertyChangedEventArgs e); 
        #endregion

        #region public properties
        /// <summary>
        /// Ruft die Liste der zugehörigen Druckjobs ab.
        /// </summary>
        /// <value>
        /// Die Liste der Jobs.
        /// </value>
        public ObservableCollection<LantavoJobItemSubset> JobItemSubsets {
            get => _jobItemSubsets;
            private set {
                if (_jobItemSubsets != value) {
                    // The handler is detached from the old collection before the new one is hooked
                    // up, so a replaced queue can no longer remove items from the current
                    // selection.
                    if (_jobItemSubsets != null) {
                        _jobItemSubsets.CollectionChanged -= JobItemSubsets_CollectionChanged;
                    }

                    _jobItemSubsets = value;
                    if (_jobItemSubsets != null) {
                        _jobItemSubsets.CollectionChanged += JobItemSubsets_CollectionChanged;
                    }

                    // Replacing the queue drops the whole selection, because the selected items
                    // belong to the old collection and would otherwise stay selected after they
                    // left the view. The lock matches the one in SetSelectedItems and
                    // JobItemSubsets_CollectionChanged.
                    lock (_selectedItems) {
                        _selectedItems.Clear();
                    }

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ruft die Liste der ausgewählten Objekte ab.
        /// </summary>
        /// <value>
        /// Liste der ausgewählten Objekte.
        /// </value>
        public ReadOnlyObservableCollection<ILantavoJobMonitorListItem> SelectedItems { get; }

        /// <summary>
        /// Ruft den aktuellen Jobschlüssel ab oder legt diesen fest.
        /// </summary>
        /// <value>
        /// Der aktuelle Jobschlüssel.
        /// </value>
        public Guid JobKey {
            get => _jobKey;
            set {
                if (_jobKey != value) {
                    _jobKey = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ruft die Sicherheitskennung des aktuellen Benutzers ab.
        /// </summary>
        /// <value>
        /// Die Sicherheitskennung.
        /// </value>
        public string CurrentUserSid {
            get => _currentUserSid;
            private set {
                if (_currentUserSid != value) {
                    _currentUserSid = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ruft ab, ob die Funktion "QueueAdmin" aktiv ist.
        /// </summary>
        /// <value>
        /// <see langword="true"/>, wenn die Funktion aktiv ist, ansonsten <see langword="false"/>.
        /// </value>
        public bool FeatureActiveQueueAdmin {
            get => _featureActiveQueueAdmin;
            private set {
                if (_featureActiveQueueAdmin != value) {
                    _featureActiveQueueAdmin = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ruft ab, ob die Funktion "QueueEdit" aktiv ist.
        /// </summary>
        /// <value>
        /// <see langword="true"/>, wenn die Funktion aktiv ist, ansonsten <see langword="false"/>.
        /// </value>
        public bool FeatureActiveQueueEdit {
            get => _featureActiveQueueEdit;
            private set {
                if (_featureActiveQueueEdit != value) {
                    _featureActiveQueueEdit = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ruft ab, ob Jobnamen fremder Benutzer anomymisiert werden.
        /// </summary>
        /// <value>
        /// <see langword="true"/>, wenn anonymisiert wird, ansonsten <see langword="false"/>.
        /// </value>
        public bool ForeignJobsAnonymizing {
            get => _foreignJobsAnonymizing;
            set {
                if (value != _foreignJobsAnonymizing) {
                    _foreignJobsAnonymizing = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region protected properties
        /// <summary>
        /// Ruft den <see cref="ILantavoFeatureManager"/> ab.
        /// </summary>
        /// <value>
        /// Der <see cref="ILantavoFeatureManager"/>.
        /// </value>
        /// <exception cref="ArgumentNullException"><see langword="null"/> ist kein gültiger Wert.</exception>
        protected ILantavoFeatureManager FeatureManager { get; }

        /// <summary>
        /// Ruft den <see cref="ILantavoConnectionController"/> ab.
        /// </summary>
        /// <value>
        /// Der <see cref="ILantavoConnectionController"/>.
        /// </value>
        /// <exception cref="ArgumentNullException"><see langword="null"/> ist kein gültiger Wert.</exception>
        protected ILantavoConnectionController ConnectionController { get; }

        /// <summary>
        /// Ruft den <see cref="ILantavoJobQueuesController"/> ab.
        /// </summary>
        /// <value>
        /// Der <see cref="ILantavoJobQueuesController"/>.
        /// </value>
        /// <exception cref="ArgumentNullException"><see langword="null"/> ist kein gültiger Wert.</exception>
        protected ILantavoJobQueuesController JobQueuesController { get; }

        /// <summary>
        /// Ruft den <see cref="ILantavoJobItemsController"/> ab.
        /// </summary>
        /// <value>
        /// Der <see cref="ILantavoJobItemsController"/>.
        /// </value>
        /// <exception cref="ArgumentNullException"><see langword="null"/> ist kein gültiger Wert.</exception>
        protected ILantavoJobItemsController JobItemsController { get; }

        /// <summary>
        /// Ruft den <see cref="ILantavoTargetController"/> ab.
        /// </summary>
        /// <value>
        /// Der <see cref="ILantavoTargetController"/>.
        /// </value>
        /// <exception cref="ArgumentNullException"><see langword="null"/> ist kein gültiger Wert.</exception>
        protected ILantavoTargetController TargetController { get; }

        /// <summary>
        /// Ruft den <see cref="ILantavoAuthenticationProvider"/> ab.
        /// </summary>
        /// <value>
        /// Der <see cref="ILantavoAuthenticationProvider"/>.
        /// </value>
        /// <exception cref="ArgumentNullException"><see langword="null"/> ist kein gültiger Wert.</exception>
        protected ILantavoAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// Ruft die wiederöffnenden Jobtypen ab oder legt diese fest.
        /// </summary>
        protected LantavoJobTypes JobTypesForReopen { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initialisiert eine Instanz der <see cref="LantavoClientJobCollectionViewModelBase"/>-Klasse.
        /// </summary>
        /// <param name="jobQueue">Die dargestellte Warteschlange.</param>
        /// <param name="connectionController">Der <see cref="ILantavoConnectionController"/>.</param>
        /// <param name="jobQueuesController">Der <see cref="ILantavoJobQueuesController"/>.</param>
        /// <param name="settingController">Der <see cref="ILantavoSettingController"/>.</param>
        /// <param name="jobItemsController">Der <see cref="ILantavoJobItemsController"/>.</param>
        /// <param name="targetController">Der <see cref="ILantavoTargetController"/>.</param>
        /// <param name="scannerController">Der <see cref="ILantavoScannerController"/>.</param>
        /// <param name="featureManager">Der <see cref="ILantavoFeatureManager"/>.</param>
        /// <param name="authenticationProvider">Der <see cref="ILantavoAuthenticationProvider"/>.</param>
        /// <exception cref="ArgumentNullException">Wenn eines der Pflichtargumente <see langword="null"/> ist.</exception>
        /// <remarks>
        /// Von diesem Konstruktor können abgeleitete Klassen profitieren.
        /// </remarks>
        protected LantavoClientJobCollectionViewModelBase(LantavoJobQueue jobQueue, ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController, ILantavoSettingController settingController, ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoScannerController scannerController, ILantavoFeatureManager featureManager, ILantavoAuthenticationProvider authenticationProvider) {
            _ = ConnectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _ = JobQueuesController = jobQueuesController ?? throw new ArgumentNullException(nameof(jobQueuesController));
            _ = _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _ = JobItemsController = jobItemsController ?? throw new ArgumentNullException(nameof(jobItemsController));
            _ = TargetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _ = AuthenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            _ = FeatureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            // Unlike the other controllers this one may be null. Every later use goes through the
            // null-conditional operator, so copy jobs then count as not reopenable.
            _scannerController = scannerController; // optional parameter

            ConnectionController.PropertyChanged += ConnectionController_PropertyChanged;

            // For an undefined queue value _getQueue stays null, and the first call to
            // RenewJobItemSubsets from FinishConstructor will then throw.
            switch(jobQueue) {
                case LantavoJobQueue.Pending:
                    _getQueue = () => JobQueuesController.PendingJobs;
                    _queuePropertyName = nameof(JobQueuesController.PendingJobs);
                    break;
                case LantavoJobQueue.Finished:
                    _getQueue = () => JobQueuesController.FinishedJobs;
                    _queuePropertyName = nameof(JobQueuesController.FinishedJobs);
                    break;
                case LantavoJobQueue.Stored:
                    _getQueue = () => JobQueuesController.StoredJobs;
                    _queuePropertyName = nameof(JobQueuesController.StoredJobs);
                    break;
                default:
                    LantavoTracer.TraceError("Undefined job queue {0}", jobQueue);
                    break;
            }

            // Each subscription is followed at once by the matching Update call, so the properties
            // hold current values from the start rather than waiting for the first change event.
            _settingController.Setting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;
            UpdateHistoryQueueSettingRelatedProperties();

            AuthenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;
            UpdateAuthenticationRelatedProperties();

            FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            UpdateFeatureRelatedProperties();

            // The selection collections are only created after the Update calls and the event
            // subscriptions above. Nothing that runs before this line may touch _selectedItems or
            // SelectedItems.
            _selectedItems = new LantavoObservableCollection<ILantavoJobMonitorListItem>();
            SelectedItems = new ReadOnlyObservableCollection<ILantavoJobMonitorListItem>(_selectedItems);
        }

        /// <summary>
        /// Beendet den Konstruktor.
        /// </summary>
        /// <remarks>
        /// ! Wichtig!
        /// Diese Methode ist der Aufsetzpunkt für abgeleitete Klassen.
        /// </remarks>
        protected void FinishConstructor() {
            // These hooks run here rather than in the base constructor, so that derived classes
            // can finish their own setup before the abstract handlers and RenewJobItemSubsets
            // reach into them. A derived constructor that never calls this method gets no queue
            // and no selection events.
            _selectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            JobQueuesController.PropertyChanged += JobQueuesController_PropertyChanged;

            // The same message type is sent by TryReopenJob as a request. HandleMessageObject
            // reacts only to the answer, which has IsRequest set to false.
            WeakReferenceMessenger.Default.Register<LantavoAskUserForStringMessageObject>(this, (r, m) => { HandleMessageObject(m); });

            RenewJobItemSubsets();
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Gibt alle selektierten Helpjob-Ids des Controllers zurück.
        /// </summary>
        /// <returns>Eine Auflistung der Helpjob-Ids.</returns>
        protected IEnumerable<long> SelectedJobItemIds() {
            // Only ids the user is entitled to are returned, so the count can be smaller than
            // SelectedItems.Count. With no QueueAdmin and no QueueEdit feature the list is always
            // empty.
            List<long> jobIdList = new();
            jobIdList.AddRange(SelectedItemsAllowedForUser().Select(x => x.Id));
            return jobIdList;
        }

        /// <summary>
        /// Öffnet den zum Eintrag ausgewählten Job, wobei über <paramref name="mode"/> zwischen verschiedenen Modi,
        /// also vollständigen oder reduzierten Duplizieren sowie Wiederöffnen, gewählt werden.
        /// </summary>
        /// <param name="mode">Der Modus des Öffnens.</param>
        protected void TryReopenJob(LantavoJobReopenMode mode) {
            // Überprüfe, ob die maximale Anzahl an offenen Jobs noch nicht erreicht ist.
            // Prüfe, ob der ausgewählte Item aus der Queue einzeln ausgewählt wurde.
            if((from SelectedItem in JobItemsController.JobItems.OfType<KeyValuePair<Guid, LantavoJobItem>>()
                    where SelectedItem.Value != null && SelectedItem.Value.JobType.HasAny(LantavoJobTypes.PrintJob)
                    select 1).Count() < 4) {

                // The limit above counts only open print jobs, taken from the JobItems entries
                // that are KeyValuePair<Guid, LantavoJobItem> with a non-null value. A fourth one
                // is refused. If the user is not allowed to see every selected item, the count
                // here can be 1 while SelectedItems holds more, and the single allowed item is the
                // one that gets opened.
                if(SelectedJobItemIds().Count() == 1) {
                    if(SelectedItemsAllowedForUser().FirstOrDefault() is LantavoJobItemSubset subset) {
                        // A host printer PIN is not asked for here. The subset and the mode travel
                        // as the message Tag, and the reopen continues in HandleMessageObject once
                        // the answer with the PIN comes back.
                        switch(subset.SecurePrintingMode) {
                            case LantavoSecurePrintingMode.HostPrinterPin:
                                var obj = new Tuple<LantavoJobItemSubset, LantavoJobReopenMode>(subset, mode);
                                var messenger = new LantavoAskUserForStringMessageObject(LantavoAskUserForStringRequestType.PrintingPin, obj);
                                _ = WeakReferenceMessenger.Default.Send(messenger);
                                break;

                            default:
                                // In every other mode the job opens at once with an empty security
                                // token.
                                DoReopenJob(mode, subset, string.Empty);
                                break;
                        }
                    }
                }
            } else {
                var string0 = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_MaxNumOpenJobsReached_Message"); //  "Die maximale Anzahl der zu öffnenden Jobs wurde erreicht!",
                var string1 = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_DialogBox_Warning_Header"); // "Warnung",
                _ = MessageBox.Show(string0, string1, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Gibt alle selektierten Helpjob-Ids des Controllers mit einem passenden Statusfilterflag zurück.
        /// </summary>
        /// <param name="statusFilter">Das Filterflag zum Ausschluss von nicht zutreffenden Jobs</param>
        /// <param name="conditionType">Ein Indikator, ob beim Filter explizit ausgeschlossen (<see langword="false"/>) oder nur eingeschlossen werden soll (<see langword="true"/>).</param>
        /// <returns>Eine Auflistung der Helpjob-Ids.</returns>
        protected IEnumerable<long> SelectedJobItemIds(LantavoProcessingStatuses statusFilter, bool conditionType) {
            List<long> jobIdList = new();

            // With conditionType false, the ids whose UnitaryStatus is not covered by statusFilter
            // are kept. With true, only those it covers are kept. HasFlag also treats a status of
            // zero as covered by any filter.
            foreach(var item in SelectedItemsAllowedForUser()) {
                if(item != null) {
                    LantavoJobItemSubset subset = item;
                    if(!conditionType) {
                        // The cast throws if a selected subset does not derive from
                        // LantavoUnitaryJobSubsetPropertiesBase. The exception reaches the
                        // caller.
                        if(!statusFilter.HasFlag(((LantavoUnitaryJobSubsetPropertiesBase)item).UnitaryStatus)) {
                            jobIdList.Add(subset.Id);
                        }
                    } else {
                        if(statusFilter.HasFlag(((LantavoUnitaryJobSubsetPropertiesBase)item).UnitaryStatus)) {
                            jobIdList.Add(subset.Id);
                        }
                    }
                }
            }
            return jobIdList;
        }

        /// <summary>
        /// Gib zurück, ob nur Kopier- oder Druckaufträge selektiert wurden.
        /// </summary>
        /// <returns><see langword="true"/>, wenn es ein oder mehrere Kopier- oder Druckaufträge gibt, <see langword="false"/> ansonsten.</returns>
        protected bool HasOnlyPrintOrCopyJobsSelected() {
            // The allowed and openable print or copy jobs are compared with all selected items,
            // including items that are not subsets at all. For example, 3 selected items with only
            // 2 of them allowed gives false.
            ILantavoJobMonitorListItem[] items = [.. SelectedItems];
            IEnumerable<LantavoJobItemSubset> results = from item in SelectedItemsAllowedForUser()
                                                    where item.JobType.HasAny(LantavoJobTypes.CopyJob | LantavoJobTypes.PrintJob)
                                                    where JobCanBeOpenedByCurrentUser(item)
                                                    select item;

            return results.Any() && results.Count() == items.Length;
        }

        /// <summary>
        /// Prüft, ob für alle selektierten HistoryJobs, die richtigen JobCreatorType gesetzt wurden.
        /// </summary>
        /// <returns><see langword="true"/> bei Erfolg, <see langword="false"/> ansonsten.</returns>
        protected bool HaveAllSelectedHistoryJobsValidJobCreatorType() =>
            SelectedItems.OfType<LantavoJobItemSubset>()
            .All(x => !x.JobCreatorType.HasAny(LantavoClientTypes.WinDriverJobMonitor | LantavoClientTypes.BackendJobMonitor));

        /// <summary>
        /// Prüft, ob es überhaupt Jobs in der Auswahl gibt.
        /// </summary>
        /// <returns><see langword="true"/>, wenn etwas selektiert wurde, <see langword="false"/> ansonsten.</returns>
        protected bool HasJobsSelected()
            => SelectedItemsAllowedForUser().Any();

        /// <summary>
        /// Prüft, ob der Helpjob aus der Pendingqueue genau einmal ausgewählt, und ob er überhaupt öffnungsfähig ist.
        /// </summary>
        /// <returns><see langword="true"/>, wenn ein Job infrage kommt, <see langword="false"/> ansonsten.</returns>
        protected bool HasOnlyOneJobSelectedWhichCanBeReopened() => HasOnlyOneJobSelected() && FirstSelectedItemCanBeReopened();

        /// <summary>
        /// Gibt alle selektierten Warteschlangen-Jobs zurück, für die der Benutzer Rechte hat.
        /// </summary>
        /// <returns>Auflistung von <see cref="LantavoJobItemSubset"/>-Objekten.</returns>
        protected IEnumerable<LantavoJobItemSubset> SelectedItemsAllowedForUser() {
            var items = SelectedItems.OfType<LantavoJobItemSubset>();

            // QueueAdmin lets every selected job through, QueueEdit only the user's own jobs, and
            // with neither feature nothing is allowed. A missing authentication is treated as the
            // user SID "-1".
            if(FeatureManager.FeatureActive("QueueAdmin")) {
                return items;
            } else if(FeatureManager.FeatureActive("QueueEdit")) {
                string userSid = AuthenticationProvider.Authentication?.User?.Sid ?? "-1";
                return from item in items
                       where item.UserSid == userSid
                       select item;
            } else {
                return new List<LantavoJobItemSubset>();
            }
        }

        /// <summary>
        /// Prüft, ob genau ein Helpjob aus der Pendingqueue ausgewählt wurde.
        /// </summary>
        /// <returns><see langword="true"/>, wenn genau ein Job ausgewählt wurde, <see langword="false"/> ansonsten.</returns>
        protected bool HasOnlyOneJobSelected() {
            // The first test counts every selected subset, whether allowed or not. The second one
            // only requires that at least one of them is allowed to the user.
            return SelectedItems.OfType<LantavoJobItemSubset>().Count() == 1 && SelectedItemsAllowedForUser().Any();
        }

        /// <summary>
        /// Prüft, ob der erste ausgewählte Job einem der wiederöffnenden Jobtypen angehört und vom aktuellen Benutzer geöffnet werden kann.
        /// </summary>
        /// <returns><see langword="true"/>, wenn der erste ausgewählte Job geöffnet werden kann, <see langword="false"/> ansonsten.</returns>
        protected bool FirstSelectedItemCanBeReopened() {

            // Only the first entry of SelectedItems is checked. If it is not a
            // LantavoJobItemSubset, the result is false even when later entries would qualify.
            if(SelectedItems.FirstOrDefault() is LantavoJobItemSubset subset) {
                bool result = subset.JobType.HasAny(JobTypesForReopen);
                // Only jobs whose target is the current host printer can be reopened.
                result &= subset.UnitaryTarget == TargetController.HostPrinter;
                if(!FeatureManager.FeatureActive("QueueEdit", "QueueAdmin")) {
                    result = false;
                }

                // The flag checks add up. A job type with both a color and a mono flag needs both
                // features, and a copy job also needs an active scanner.
                if(subset.JobType.HasAny(LantavoJobTypes.ColorPrintJob)) {
                    result &= FeatureManager.FeatureActive("ColorPrint");
                }
                if(subset.JobType.HasAny(LantavoJobTypes.MonoPrintJob)) {
                    result &= FeatureManager.FeatureActive("MonoPrint");
                }

                if(subset.JobType.HasAny(LantavoJobTypes.ColorCopyJob)) {
                    result &= FeatureManager.FeatureActive("ColorCopy") && _scannerController?.ActiveScanner != null;
                }
                if(subset.JobType.HasAny(LantavoJobTypes.MonoCopyJob)) {
                    result &= FeatureManager.FeatureActive("MonoCopy") && _scannerController?.ActiveScanner != null;
                }

                if(result) {
                    string userSid = AuthenticationProvider.Authentication?.User?.Sid ?? "-1";
                    bool foreignJob = subset.UserSid != userSid;

                    // A foreign job with a host printer PIN or with PIN printing disabled needs
                    // QueueAdmin. A personalized PIN job can only be opened by its owner, even
                    // with QueueAdmin. Any other mode leaves the earlier result unchanged.
                    switch(subset.SecurePrintingMode) {
                        case LantavoSecurePrintingMode.HostPrinterPin:
                        case LantavoSecurePrintingMode.Disabled:
                            result = !foreignJob || FeatureManager.FeatureActive("QueueAdmin");
                            break;
                        case LantavoSecurePrintingMode.PersonalizedPin:
                            result = !foreignJob;
                            break;
                        default:
                            break;
                    }
                }

                return result;
            }
            return false;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Sendet eine Anforderung zum Öffnen eines Druckauftrags an BlackBird.
        /// </summary>
        /// <param name="mode">Modus zum initialen Starten einer Sitzung.</param>
        /// <param name="item">Der Auftrag, der manipuliert werden soll.</param>
        /// <param name="securityToken">ein zuvor geholtes Security-Token oder eine leere Zeichenkette.</param>
        private void DoReopenJob(LantavoJobReopenMode mode, LantavoJobItemSubset item, string securityToken) {
            // Other receivers can veto the open through AllowJobOpen. When they do, the job is not
            // opened and JobKey is kept.
            var queryJobOpenedMessageObject = new LantavoQueryJobOpenedMessageObject(item.JobType);
            _ = WeakReferenceMessenger.Default.Send(queryJobOpenedMessageObject);
            if(queryJobOpenedMessageObject.AllowJobOpen) {
                switch(mode) {
                    case LantavoJobReopenMode.CloneJobCompletely:
                        // The boolean argument is the only difference between the two clone modes:
                        // false for CloneJobCompletely, true for CloneJobUnfinished.
                        JobItemsController.ConstructNewJobItemFromExisting(JobKey, item.Id, false, securityToken, false);
                        break;
                    case LantavoJobReopenMode.CloneJobUnfinished:
                        JobItemsController.ConstructNewJobItemFromExisting(JobKey, item.Id, true, securityToken, false);
                        break;
                    case LantavoJobReopenMode.ReopenJob:
                        JobItemsController.OpenJobItem(JobKey, item.Id, securityToken);
                        break;
                    default:
                        LantavoTracer.TraceError("Unsupported reopen mode {0}", mode);
                        break;
                }

                // The opened message is also sent for an unsupported mode, even though no job was
                // opened in that case.
                var jobOpenedMessageObject = new LantavoJobOpenedMessageObject(JobKey, item.JobType);
                _ = WeakReferenceMessenger.Default.Send(jobOpenedMessageObject);
                // A new key is drawn after every open attempt that got past the veto, so the next
                // job never reuses the key that was just announced.
                JobKey = Guid.NewGuid();
            }
        }

        private void HandleMessageObject(LantavoAskUserForStringMessageObject messageObject) {
            try {
                // Only a valid, unhandled PIN answer that carries a Tag is processed. Setting
                // IsHandled afterwards keeps a second view model registered for the same message
                // from opening the job again.
                if(messageObject is { IsRequest: false, RequestType: LantavoAskUserForStringRequestType.PrintingPin, Tag: not null, IsValid: true, IsHandled: false }) {
                    if(messageObject.Tag is Tuple<LantavoJobItemSubset, LantavoJobReopenMode> tuple) {
                        DoReopenJob(tuple.Item2, tuple.Item1, messageObject.RequestedString);
                        messageObject.IsHandled = true;
                    }
                }
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private bool JobCanBeOpenedByCurrentUser(LantavoJobItemSubset subset) {
            bool result = true;

            // Queue-Edit und Queue-Admin
            if(!FeatureManager.FeatureActive(["QueueEdit", "QueueAdmin"])) {
                result = false;
            }

            // case Jobeinsicht
            if(result) {
                string userSid = AuthenticationProvider.Authentication?.User?.Sid ?? "-1";
                bool foreignJob = subset.UserSid != userSid;

                switch(subset.SecurePrintingMode) {
                    case LantavoSecurePrintingMode.Disabled:
                    case LantavoSecurePrintingMode.HostPrinterPin:
                        result = !foreignJob || FeatureManager.FeatureActive("QueueAdmin");
                        break;
                    case LantavoSecurePrintingMode.PersonalizedPin:
                        result = !foreignJob;
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        private void RenewJobItemSubsets() {
            // Setting the property replaces the collection and clears the selection whenever the
            // controller hands out a different instance.
            JobItemSubsets = _getQueue();
        }

        private void UpdateAuthenticationRelatedProperties() {
            var authentication = AuthenticationProvider.Authentication;
            CurrentUserSid = authentication?.User?.Sid ?? "-1";
        }

        private void UpdateFeatureRelatedProperties() {
            FeatureActiveQueueAdmin = FeatureManager.FeatureActive("QueueAdmin");
            FeatureActiveQueueEdit = FeatureManager.FeatureActive("QueueEdit");
        }

        private void UpdateHistoryQueueSettingRelatedProperties() {
            ForeignJobsAnonymizing = _settingController.Setting.HistoryQueueSetting.ForeignJobsAnonymizing;
        }

        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                HandleConnectionControllerPropertyChanged(sender, e);
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                switch(e.PropertyName) {
                    case nameof(LantavoHistoryQueueSetting.ForeignJobsAnonymizing):
                        UpdateHistoryQueueSettingRelatedProperties();
                        break;
                }
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Authentication changes may be raised off the UI thread, so the update is queued on
            // the dispatcher. The call does not wait for it, and CurrentUserSid therefore lags for
            // a moment.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                try {
                    switch(e.PropertyName) {
                        case nameof(ILantavoAuthenticationProvider.Authentication):
                            UpdateAuthenticationRelatedProperties();
                            break;
                    }
                } catch(Exception ex) {
                    LantavoTracer.TraceException(ex);
                }
            }).WaitNot("AuthenticationProvider_PropertyChanged");
        }

        private void FeatureManager_FeaturesChanged(object sender, EventArgs e) {
            try {
                UpdateFeatureRelatedProperties();
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobQueuesController_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                // Only a change of the queue this view shows renews the list. Changes to the other
                // queues are ignored.
                if(e.PropertyName == _queuePropertyName) {
                    RenewJobItemSubsets();
                }
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobItemSubsets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            try {
                // Removed or replaced queue items are taken out of the selection as well. Added or
                // moved items leave it unchanged, and Reset clears it.
                lock(_selectedItems) {
                    switch(e.Action) {
                        case NotifyCollectionChangedAction.Remove:
                        case NotifyCollectionChangedAction.Replace:
                            if(e.OldItems != null) {
                                foreach(var item in e.OldItems) {
                                    _ = _selectedItems.Remove(item as ILantavoJobMonitorListItem);
                                }
                            }
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            _selectedItems.Clear();
                            break;
                    }
                }
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            try {
                HandleSelectedItemsCollectionChanged(sender, e);
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                HandleSelectedItemPropertyChanged(sender, e);
            } catch(Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion

        #region ILantavoJobMonitorListItem interface public methods
        /// <summary>
        /// Legt die ausgewählten Items fest.
        /// </summary>
        /// <param name="currentSelectedItems">Die zu setzenden Items.</param>
        public virtual void SetSelectedItems(IEnumerable<ILantavoJobMonitorListItem> currentSelectedItems) {
            // The handlers are detached from the old items before the replacement and attached to
            // the new ones after it, so no item ends up with two subscriptions or with a leftover
            // one.
            lock(_selectedItems) {
                foreach(ILantavoJobMonitorListItem item in _selectedItems) {
                    item.PropertyChanged -= SelectedItem_PropertyChanged;
                }

                _selectedItems.ReplaceAllRange(currentSelectedItems);
                foreach(var item in _selectedItems) {
                    item.PropertyChanged += SelectedItem_PropertyChanged;
                }
            }
        }
        #endregion

        #region LantavoControlViewModel
        /// <summary>
        /// Definiert in abgeleiteten Klassen Anweisungen, die bei der Zerstörung des Objekts ausgeführt werden müssen.
        /// </summary>
        public override void Cleanup() {
            ConnectionController.PropertyChanged -= ConnectionController_PropertyChanged;

            // The messenger registration is not undone here. It is held weakly by
            // WeakReferenceMessenger.
            foreach(ILantavoJobMonitorListItem item in _selectedItems) {
                item.PropertyChanged -= SelectedItem_PropertyChanged;
            }

            if(_jobItemSubsets != null) {
                _jobItemSubsets.CollectionChanged -= JobItemSubsets_CollectionChanged;
            }

            _selectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
            JobQueuesController.PropertyChanged -= JobQueuesController_PropertyChanged;

            base.Cleanup();
        }
        #endregion
    }
}
